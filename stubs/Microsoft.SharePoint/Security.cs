// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: users, groups, role definitions and role assignments with inheritance, held
// in memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    #region Securable objects

    /// <summary>
    /// An object that has permissions: either its own role assignments or, while it inherits,
    /// those of its first parent that has its own.
    /// </summary>
    [Serializable]
    public abstract class SPSecurableObject
    {
        private SPRoleAssignmentCollection ownRoleAssignments;
        private bool hasUniqueRoleAssignments;

        internal SPSecurableObject()
        {
        }

        /// <summary>
        /// The object permissions are inherited from (web for a list, folder item or list for an
        /// item, parent web for a web).
        /// </summary>
        internal abstract SPSecurableObject ParentSecurable { get; }

        /// <summary>
        /// The objects directly below this one that can hold their own permissions.
        /// </summary>
        internal abstract IEnumerable<SPSecurableObject> ChildSecurables { get; }

        /// <summary>
        /// True when the object holds its own role assignments.
        /// </summary>
        public virtual bool HasUniqueRoleAssignments
        {
            get { return hasUniqueRoleAssignments; }
        }

        /// <summary>
        /// The role assignments in effect: the object's own, or the inherited ones.
        /// </summary>
        public virtual SPRoleAssignmentCollection RoleAssignments
        {
            get
            {
                if (hasUniqueRoleAssignments || ParentSecurable == null)
                {
                    if (ownRoleAssignments == null)
                    {
                        ownRoleAssignments = new SPRoleAssignmentCollection();
                    }
                    return ownRoleAssignments;
                }
                return ParentSecurable.RoleAssignments;
            }
        }

        /// <summary>
        /// Gives the object its own role assignments, copied from the parent or empty.
        /// </summary>
        public virtual void BreakRoleInheritance(bool copyRoleAssignments)
        {
            if (hasUniqueRoleAssignments)
            {
                return;
            }
            SPRoleAssignmentCollection inherited = RoleAssignments;
            MakeUnique();
            if (copyRoleAssignments)
            {
                for (int i = 0; i < inherited.Count; i++)
                {
                    ownRoleAssignments.Add(inherited[i]);
                }
            }
        }

        /// <summary>
        /// As BreakRoleInheritance(bool); with clearSubscopes the objects below that hold their
        /// own permissions go back to inheriting.
        /// </summary>
        public virtual void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            BreakRoleInheritance(copyRoleAssignments);
            if (clearSubscopes)
            {
                foreach (SPSecurableObject child in ChildSecurables)
                {
                    child.ResetSubtree();
                }
            }
        }

        /// <summary>
        /// Drops the object's own role assignments; it inherits its parent's again.
        /// </summary>
        public virtual void ResetRoleInheritance()
        {
            if (ParentSecurable == null)
            {
                return;
            }
            hasUniqueRoleAssignments = false;
            ownRoleAssignments = null;
        }

        internal void MakeUnique()
        {
            hasUniqueRoleAssignments = true;
            ownRoleAssignments = new SPRoleAssignmentCollection();
        }

        private void ResetSubtree()
        {
            ResetRoleInheritance();
            foreach (SPSecurableObject child in ChildSecurables)
            {
                child.ResetSubtree();
            }
        }
    }

    #endregion

    #region Principals

    /// <summary>
    /// A user or group of a site collection.
    /// </summary>
    [Serializable]
    public class SPPrincipal
    {
        internal SPPrincipal(int id, string loginName, string name)
        {
            ID = id;
            LoginName = loginName;
            Name = name;
        }

        /// <summary>
        /// ID of the principal in its site collection.
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// Display name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Login name (the group name for a group).
        /// </summary>
        internal string LoginName { get; private set; }
    }

    /// <summary>
    /// A user of a site collection.
    /// </summary>
    [Serializable]
    public class SPUser : SPPrincipal
    {
        internal SPUser(int id, string loginName, string name)
            : base(id, loginName, name)
        {
        }

        /// <summary>
        /// A token that opens a site collection as this user.
        /// </summary>
        public SPUserToken UserToken
        {
            get { return new SPUserToken(LoginName); }
        }
    }

    /// <summary>
    /// A group of a site collection.
    /// </summary>
    [Serializable]
    public class SPGroup : SPPrincipal
    {
        /// <summary>
        /// No group is made in the farm; the class still needs a constructor that calls its base.
        /// </summary>
        private SPGroup()
            : base(0, null, null)
        {
        }
    }

    /// <summary>
    /// The users of a site collection.
    /// </summary>
    [Serializable]
    public class SPUserCollection : IEnumerable
    {
        private readonly List<SPUser> users = new List<SPUser>();

        internal SPUserCollection()
        {
        }

        /// <summary>
        /// The user with that login name.
        /// </summary>
        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = Find(loginName);
                if (user == null)
                {
                    throw new SPException("User cannot be found.");
                }
                return user;
            }
        }

        internal SPUser Find(string loginName)
        {
            lock (users)
            {
                return users.Find(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal void Add(SPUser user)
        {
            lock (users)
            {
                users.Add(user);
            }
        }

        /// <summary>
        /// The next free principal ID, users and groups sharing one sequence.
        /// </summary>
        internal int NextId(SPGroupCollection groups)
        {
            int max = 0;
            lock (users)
            {
                foreach (SPUser user in users)
                {
                    if (user.ID != SPSite.SystemAccountId && user.ID > max)
                    {
                        max = user.ID;
                    }
                }
            }
            foreach (SPGroup group in groups)
            {
                max = Math.Max(max, group.ID);
            }
            return max + 1;
        }

        public IEnumerator GetEnumerator()
        {
            lock (users)
            {
                return new List<SPUser>(users).GetEnumerator();
            }
        }
    }

    /// <summary>
    /// The groups of a site collection.
    /// </summary>
    [Serializable]
    public class SPGroupCollection : IEnumerable
    {
        internal readonly List<SPGroup> groups = new List<SPGroup>();

        internal SPGroupCollection()
        {
        }

        public IEnumerator GetEnumerator()
        {
            lock (groups)
            {
                return new List<SPGroup>(groups).GetEnumerator();
            }
        }
    }

    #endregion

    #region Role definitions

    /// <summary>
    /// A permission level.
    /// </summary>
    [Serializable]
    public class SPRoleDefinition
    {
        internal SPRoleDefinition(SPRoleType type, string name)
        {
            Type = type;
            Name = name;
        }

        /// <summary>
        /// The built-in kind of the permission level.
        /// </summary>
        public SPRoleType Type { get; private set; }

        /// <summary>
        /// Name of the permission level ("Full Control", "Read", ...).
        /// </summary>
        internal string Name { get; private set; }
    }

    /// <summary>
    /// The permission levels of a site collection.
    /// </summary>
    [Serializable]
    public class SPRoleDefinitionCollection
    {
        internal readonly List<SPRoleDefinition> definitions = new List<SPRoleDefinition>();

        internal SPRoleDefinitionCollection()
        {
        }

        /// <summary>
        /// The built-in permission levels every site has.
        /// </summary>
        internal void AddBuiltIn()
        {
            definitions.Add(new SPRoleDefinition(SPRoleType.Administrator, "Full Control"));
            definitions.Add(new SPRoleDefinition(SPRoleType.WebDesigner, "Design"));
            definitions.Add(new SPRoleDefinition(SPRoleType.Editor, "Edit"));
            definitions.Add(new SPRoleDefinition(SPRoleType.Contributor, "Contribute"));
            definitions.Add(new SPRoleDefinition(SPRoleType.Reader, "Read"));
            definitions.Add(new SPRoleDefinition(SPRoleType.Guest, "Limited Access"));
        }

        /// <summary>
        /// The permission level of that kind.
        /// </summary>
        public SPRoleDefinition GetByType(SPRoleType roleType)
        {
            SPRoleDefinition definition = definitions.Find(d => d.Type == roleType);
            if (definition == null)
            {
                throw new ArgumentException("Value does not fall within the expected range.");
            }
            return definition;
        }
    }

    /// <summary>
    /// The permission levels a role assignment gives.
    /// </summary>
    [Serializable]
    public class SPRoleDefinitionBindingCollection
    {
        private readonly List<SPRoleDefinition> bindings = new List<SPRoleDefinition>();

        internal SPRoleDefinitionBindingCollection()
        {
        }

        public SPRoleDefinition this[int index]
        {
            get { return bindings[index]; }
        }

        public int Count
        {
            get { return bindings.Count; }
        }

        /// <summary>
        /// Adds a permission level; one already bound is not added twice.
        /// </summary>
        public void Add(SPRoleDefinition roleDefinition)
        {
            if (!bindings.Contains(roleDefinition))
            {
                bindings.Add(roleDefinition);
            }
        }
    }

    #endregion

    #region Role assignments

    /// <summary>
    /// The permission levels a principal has on an object.
    /// </summary>
    [Serializable]
    public class SPRoleAssignment
    {
        private readonly SPRoleDefinitionBindingCollection roleDefinitionBindings = new SPRoleDefinitionBindingCollection();

        public SPRoleAssignment(SPPrincipal principal)
        {
            Member = principal;
        }

        /// <summary>
        /// The user or group.
        /// </summary>
        public SPPrincipal Member { get; private set; }

        /// <summary>
        /// The permission levels given.
        /// </summary>
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings
        {
            get { return roleDefinitionBindings; }
        }
    }

    /// <summary>
    /// The role assignments of an object.
    /// </summary>
    [Serializable]
    public class SPRoleAssignmentCollection
    {
        private readonly List<SPRoleAssignment> assignments = new List<SPRoleAssignment>();

        internal SPRoleAssignmentCollection()
        {
        }

        public SPRoleAssignment this[int index]
        {
            get { return assignments[index]; }
        }

        public int Count
        {
            get { return assignments.Count; }
        }

        /// <summary>
        /// Gives the assignment's principal its permission levels on this object. The object
        /// keeps its own copy; a principal already assigned gets the levels added to its entry.
        /// </summary>
        public void Add(SPRoleAssignment roleAssignment)
        {
            SPRoleAssignment entry = assignments.Find(a => a.Member == roleAssignment.Member);
            if (entry == null)
            {
                entry = new SPRoleAssignment(roleAssignment.Member);
                assignments.Add(entry);
            }
            for (int i = 0; i < roleAssignment.RoleDefinitionBindings.Count; i++)
            {
                entry.RoleDefinitionBindings.Add(roleAssignment.RoleDefinitionBindings[i]);
            }
        }

        /// <summary>
        /// Removes the assignment at that position.
        /// </summary>
        public void Remove(int index)
        {
            assignments.RemoveAt(index);
        }
    }

    #endregion
}
