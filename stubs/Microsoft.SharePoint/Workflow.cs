// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: workflow associations and the workflow manager. The in-memory farm runs no
// workflow engine and makes no workflow associations, so a list's associations stay empty.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>
    /// A workflow started on an item.
    /// </summary>
    public sealed class SPWorkflow
    {
    }

    /// <summary>
    /// A workflow bound to a list, with the events it starts on.
    /// </summary>
    [Serializable]
    public sealed class SPWorkflowAssociation
    {
        public bool AutoStartChange { get; private set; }

        public bool AutoStartCreate { get; private set; }

        public string AssociationData { get; private set; }
    }

    /// <summary>
    /// The workflow associations of a list.
    /// </summary>
    [Serializable]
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
    [Serializable]
    public sealed class SPWorkflowManager
    {
        internal SPWorkflowManager()
        {
        }

        /// <summary>
        /// Starts the association's workflow on the item. With no workflow engine the started
        /// workflow has nothing to run.
        /// </summary>
        public SPWorkflow StartWorkflow(SPListItem item, SPWorkflowAssociation association, string eventData, bool isAutoStart)
        {
            return new SPWorkflow();
        }
    }
}
