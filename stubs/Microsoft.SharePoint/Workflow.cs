// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: workflow associations and the workflow manager. A started workflow is
// recorded on its item; the in-memory farm runs no workflow engine.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>
    /// A workflow started on an item.
    /// </summary>
    public sealed class SPWorkflow
    {
        internal SPWorkflow(SPListItem item, SPWorkflowAssociation association, string eventData, bool isAutoStart)
        {
            Item = item;
            Association = association;
            EventData = eventData;
            IsAutoStart = isAutoStart;
            Created = DateTime.Now;
        }

        internal SPListItem Item { get; private set; }

        internal SPWorkflowAssociation Association { get; private set; }

        internal string EventData { get; private set; }

        internal bool IsAutoStart { get; private set; }

        internal DateTime Created { get; private set; }
    }

    /// <summary>
    /// A workflow bound to a list, with the events it starts on.
    /// </summary>
    public sealed class SPWorkflowAssociation
    {
        internal SPWorkflowAssociation(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        public bool AutoStartChange { get; set; }

        public bool AutoStartCreate { get; set; }

        public string AssociationData { get; set; }
    }

    /// <summary>
    /// The workflow associations of a list.
    /// </summary>
    public sealed class SPWorkflowAssociationCollection
    {
        internal readonly List<SPWorkflowAssociation> associations = new List<SPWorkflowAssociation>();

        internal SPWorkflowAssociationCollection()
        {
        }

        public SPWorkflowAssociation this[int index]
        {
            get { return associations[index]; }
        }

        public int Count
        {
            get { return associations.Count; }
        }
    }

    /// <summary>
    /// Starts workflows on the items of a site collection.
    /// </summary>
    public sealed class SPWorkflowManager
    {
        internal SPWorkflowManager()
        {
        }

        /// <summary>
        /// Starts the association's workflow on the item; the item keeps the started workflow.
        /// </summary>
        public SPWorkflow StartWorkflow(SPListItem item, SPWorkflowAssociation association, string eventData, bool isAutoStart)
        {
            SPWorkflow workflow = new SPWorkflow(item, association, eventData, isAutoStart);
            lock (item.workflows)
            {
                item.workflows.Add(workflow);
            }
            return workflow;
        }
    }
}
