/*
 * Holds process-wide settings as mutable static fields: credentials for the source and target
 * SharePoint sites, which stay null until supplied, and three switches whose defaults run
 * workflows, skip errors and preserve permissions.
 */
using JaldaFen.ProceedureDialog;
using Microsoft.SharePoint;
using System.DirectoryServices.AccountManagement;
using Microsoft.SharePoint.Client;

namespace TelviVio
{
    public static class ConsoleInputData
    {
        public static bool IsWorkflowsShouldBeSkipped = false;
        public static string SourceLogin = null;
        public static string SourcePass = null;
        public static string TargetLogin = null;
        public static string TargetPass = null;
        public static bool isErrorsSkipMode = true;
        public static bool isPermissionsEnabled = true;
    }
}
