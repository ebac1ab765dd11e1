// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client.dll): permissions, users and
// role definitions, written from this project's callers. Each proxy is a view over the server objects.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    #region Securable objects and role assignments

    public class SecurableObject : ClientObject
    {
        private RoleAssignmentCollection roleAssignments;

        internal SPSecurableObject SPSecurable
        {
            get { return (SPSecurableObject)ServerObject; }
        }

        public RoleAssignmentCollection RoleAssignments
        {
            get
            {
                if (roleAssignments == null)
                {
                    roleAssignments = Child<RoleAssignmentCollection>(() => SPSecurable.RoleAssignments);
                    roleAssignments.Owner = this;
                }
                return roleAssignments;
            }
        }

        /// <summary>
        /// In this stub the value is read straight from the server object, so it needs no Load or
        /// ExecuteQuery and is always current. The real client object throws
        /// PropertyOrFieldNotInitializedException until the property has been loaded. The other
        /// getters in this file behave the same way.
        /// </summary>
        public bool HasUniqueRoleAssignments
        {
            get { return SPSecurable.HasUniqueRoleAssignments; }
        }

        public virtual void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            Context.AddQuery(() => SPSecurable.BreakRoleInheritance(copyRoleAssignments, clearSubscopes));
        }

        public virtual void ResetRoleInheritance()
        {
            Context.AddQuery(() => SPSecurable.ResetRoleInheritance());
        }
    }

    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        /// <summary>
        /// The object whose assignments these are.
        /// </summary>
        internal SecurableObject Owner;

        /// <summary>
        /// The assignments in effect now (they change when the owner stops inheriting).
        /// </summary>
        internal SPRoleAssignmentCollection SPRoleAssignments
        {
            get { return Owner.SPSecurable.RoleAssignments; }
        }

        internal override IEnumerable<RoleAssignment> FetchItems()
        {
            List<RoleAssignment> result = new List<RoleAssignment>();
            for (int i = 0; i < SPRoleAssignments.Count; i++)
            {
                RoleAssignment assignment = Wrap<RoleAssignment>(SPRoleAssignments[i]);
                assignment.Collection = this;
                result.Add(assignment);
            }
            return result;
        }

        /// <summary>
        /// Gives the principal the roles when the query runs.
        /// </summary>
        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            RoleAssignment assignment = Child<RoleAssignment>(null);
            assignment.Collection = this;
            Context.AddQuery(() =>
            {
                SPRoleAssignment created = new SPRoleAssignment((SPPrincipal)principal.ServerObject);
                foreach (RoleDefinition definition in roleBindings)
                {
                    created.RoleDefinitionBindings.Add((SPRoleDefinition)definition.ServerObject);
                }
                SPRoleAssignments.Add(created);
                assignment.Bind(created);
            });
            return assignment;
        }
    }

    public class RoleAssignment : ClientObject
    {
        private Principal member;
        private RoleDefinitionBindingCollection roleDefinitionBindings;

        /// <summary>
        /// The collection the assignment was read from.
        /// </summary>
        internal RoleAssignmentCollection Collection;

        internal SPRoleAssignment SPRoleAssignment
        {
            get { return (SPRoleAssignment)ServerObject; }
        }

        public Principal Member
        {
            get { return member ?? (member = Child<Principal>(() => SPRoleAssignment.Member)); }
        }

        public RoleDefinitionBindingCollection RoleDefinitionBindings
        {
            get { return roleDefinitionBindings ?? (roleDefinitionBindings = Child<RoleDefinitionBindingCollection>(() => SPRoleAssignment.RoleDefinitionBindings)); }
        }

        /// <summary>
        /// Leaves the loaded collection at once; the member's assignment is removed from the object
        /// when the query runs.
        /// </summary>
        public void DeleteObject()
        {
            if (Collection.Items != null)
            {
                Collection.Items.Remove(this);
            }
            Context.AddQuery(() =>
            {
                int memberId = SPRoleAssignment.Member.ID;
                SPRoleAssignmentCollection assignments = Collection.SPRoleAssignments;
                for (int i = 0; i < assignments.Count; i++)
                {
                    if (assignments[i].Member.ID == memberId)
                    {
                        assignments.Remove(i);
                        break;
                    }
                }
            });
        }
    }

    #endregion

    #region Role definitions

    public class RoleDefinition : ClientObject
    {
        internal SPRoleDefinition SPRoleDefinition
        {
            get { return (SPRoleDefinition)ServerObject; }
        }

        public RoleType RoleTypeKind
        {
            get { return ServerValues.ByName<RoleType>(SPRoleDefinition.Type); }
        }

        public string Name
        {
            get { return SPRoleDefinition.Name; }
        }
    }

    public class RoleDefinitionCollection : ClientObject
    {
        /// <summary>
        /// The web's role definition of this type, found when the query runs.
        /// </summary>
        public RoleDefinition GetByType(RoleType roleType)
        {
            return Child<RoleDefinition>(() => ((SPRoleDefinitionCollection)ServerObject).GetByType(ServerValues.ByName<SPRoleType>(roleType)));
        }
    }

    /// <summary>
    /// The roles of one assignment: read from the server, or made on the client for RoleAssignments.Add.
    /// </summary>
    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        internal RoleDefinitionBindingCollection()
        {
        }

        public RoleDefinitionBindingCollection(ClientRuntimeContext context)
        {
            Init(context, null);
            Items = new List<RoleDefinition>();
        }

        internal override IEnumerable<RoleDefinition> FetchItems()
        {
            SPRoleDefinitionBindingCollection bindings = (SPRoleDefinitionBindingCollection)ServerObject;
            List<RoleDefinition> result = new List<RoleDefinition>();
            for (int i = 0; i < bindings.Count; i++)
            {
                result.Add(Wrap<RoleDefinition>(bindings[i]));
            }
            return result;
        }

        public void Add(RoleDefinition roleDefinition)
        {
            TypedItems.Add(roleDefinition);
        }
    }

    public enum RoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5,
        Editor = 6
    }

    #endregion

    #region Principals

    public class Principal : ClientObject
    {
        internal SPPrincipal SPPrincipal
        {
            get { return (SPPrincipal)ServerObject; }
        }

        public int Id
        {
            get { return SPPrincipal.ID; }
        }

        public string Title
        {
            get { return SPPrincipal.Name; }
        }

        public string LoginName
        {
            get { return SPPrincipal.LoginName; }
        }
    }

    /// <summary>
    /// In this stub a User carries only the Principal members. The real User class adds properties
    /// such as Email and IsSiteAdmin.
    /// </summary>
    public class User : Principal
    {
    }

    #endregion
}
