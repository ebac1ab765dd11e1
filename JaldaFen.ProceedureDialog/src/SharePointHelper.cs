/*
 * Runs batch operations and principal lookups against SharePoint sites. Each site method opens the
 * site under the current identity, or under the given user token when one is supplied, and
 * disposes the site and web through using blocks. DeleteAllItems builds a delete batch covering
 * every item in the named list and runs it, while AddAllItems runs a batch supplied by the caller
 * and returns the response. The lookups match users before groups by name, or, through the client
 * object model, resolve a login with EnsureUser.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;

namespace JaldaFen.ProceedureDialog
{
    class SharePointHelper
    {

        /// <summary>
        /// A null token opens the site under the process identity; otherwise the site runs as that
        /// token's user. The list is found through the web's list collection indexer using the
        /// given string.
        /// </summary>
        public static void DeleteAllItems(string site, SPUserToken token, string list)
        {
            if (token == null)
            {
                using (SPSite spSite = new SPSite(site))
                {
                    using (SPWeb spWeb = spSite.OpenWeb())
                    {
                        StringBuilder batch = BuildBatchDeleteCommand(spWeb.Lists[list]);
                        // The batch is run on the same web that OpenWeb() returned the list from;
                        // the list ID in each Method selects the target list.
                        spWeb.ProcessBatchData(batch.ToString());
                    }
                }
            }
            else
            {
                using (SPSite spSite = new SPSite(site, token))
                {
                    using (SPWeb spWeb = spSite.OpenWeb())
                    {
                        StringBuilder batch = BuildBatchDeleteCommand(spWeb.Lists[list]);
                        spWeb.ProcessBatchData(batch.ToString());
                    }
                }
            }
        }

        public static string AddAllItems(string site, string Batch, SPUserToken token)
        {
            String ReturnString = "";

            if (token == null)
            {
                using (SPSite spSite = new SPSite(site))
                {
                    using (SPWeb spWeb = spSite.OpenWeb())
                    {
                        // Returns whatever ProcessBatchData reports for the batch, which is passed
                        // through unchanged.
                        ReturnString = spWeb.ProcessBatchData(Batch);
                    }
                }
            }
            else
            {
                // The stacked using statements dispose the web before the site.
                using (SPSite spSite = new SPSite(site, token))
                using (SPWeb spWeb = spSite.OpenWeb())
                {
                    ReturnString = spWeb.ProcessBatchData(Batch);
                }
            }

            return ReturnString;
        }

        /// <summary>
        /// Build Xml string to Delete SP List Items
        /// </summary>
        private static StringBuilder BuildBatchDeleteCommand(SPList spList)
        {
            // For a list whose items have IDs 3 and 7, the batch holds two Method elements with ID
            // 3 and ID 7, each with Cmd Delete and each scoped to the list's ID. An empty list
            // yields only the declaration and an empty Batch element.
            StringBuilder methodBuilder = new StringBuilder();
            methodBuilder.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?><Batch>");
            // The list ID is concatenated in once, so {0} is the only format slot, and it is
            // filled with each item's ID.
            string method = @"<Method><SetList Scope=""Request"">" + spList.ID + @"</SetList><SetVar Name=""ID"">{0}</SetVar><SetVar Name=""Cmd"">Delete</SetVar></Method>";
            foreach (SPListItem item in spList.Items)
            {
                methodBuilder.Append(String.Format(method, item.ID.ToString()));
            }
            methodBuilder.Append("</Batch>");
            return methodBuilder;
        }

        public static bool IsSPPrincipalDefined(SPWeb spWeb, SPPrincipal principal)
        {
            // Compares names with the case-sensitive string ==. Users are checked before groups,
            // and the method returns true on the first match.
            foreach (SPUser user in spWeb.Users)
            {
                if (user.Name == principal.Name)
                {
                    return true;
                }
            }

            foreach (SPGroup group in spWeb.Groups)
            {
                if (group.Name == principal.Name)
                {
                    return true;
                }
            }


            return false;
        }
        
        /// <summary>
        /// Simply checks if a given member match's any User or Group membership
        /// </summary>
        public static SPPrincipal MemberDefined(SPWeb spWeb, string member)
        {

            // When a user and a group share a name, the user is returned. Null is returned when
            // nothing matches.
            foreach (SPUser user in spWeb.Users)
            {
                if (user.Name == member)
                {
                    return user;
                }
            }

            foreach (SPGroup group in spWeb.Groups)
            {
                if (group.Name == member)
                {
                    return group;
                }
            }


            return null;
        }

        /// <summary>
        /// Resolves a given member to a site user
        /// </summary>
        public static Principal MemberDefined(ClientContext ctx, Web web, string member)
        {
            try
            {
                Principal PRINCIPAL = web.EnsureUser(member.Replace(" ", "")); ;
                // EnsureUser and Load are only queued here. ExecuteQuery sends them and throws if
                // the login cannot be resolved, and the empty catch then moves on to the next
                // attempt.
                ctx.Load(PRINCIPAL);
                ctx.ExecuteQuery();
                return PRINCIPAL;
            }
            catch { }

            try
            {
                Principal PRINCIPAL = web.EnsureUser(member.Replace(" ", "")); ;
                ctx.Load(PRINCIPAL);
                ctx.ExecuteQuery();
                return PRINCIPAL;
            }
            catch { }

            try
            {
                // The final attempt passes the name unchanged, with its spaces kept.
                Principal PRINCIPAL = web.EnsureUser(member);
                ctx.Load(PRINCIPAL);
                ctx.ExecuteQuery();
                return PRINCIPAL;
            }
            catch { }
            
            // Reached only when every attempt has thrown.
            return null;
        }
    }

}
