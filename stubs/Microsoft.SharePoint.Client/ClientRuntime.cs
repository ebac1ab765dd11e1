// Stand-in for SharePoint's client object model (the runtime part, Microsoft.SharePoint.Client.Runtime.dll),
// written from this project's callers. No network: every client object is a view over the in-process
// server stand-in (Microsoft.SharePoint); calls are queued and run, in order, by ExecuteQuery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    #region Context

    /// <summary>
    /// Holds the queue of pending operations; ExecuteQuery runs them in the order they were made.
    /// </summary>
    public class ClientRuntimeContext : IDisposable
    {
        private readonly List<PendingAction> pending = new List<PendingAction>();
        internal ExceptionHandlingScope CurrentScope;
        internal bool CurrentScopeInCatch;
        private readonly string url;

        internal ClientRuntimeContext(string url)
        {
            this.url = url;
        }

        internal string Url
        {
            get { return url; }
        }

        public ICredentials Credentials { get; set; }

        /// <summary>
        /// The server's build version, known once a query has run.
        /// </summary>
        public Version ServerVersion { get; internal set; }

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        /// <summary>
        /// Queues an operation, inside the scope block that is open at the time.
        /// </summary>
        internal void AddQuery(Action action)
        {
            pending.Add(new PendingAction { Run = action, Scope = CurrentScope, InCatch = CurrentScopeInCatch });
        }

        /// <summary>
        /// Registers the object and the given properties to be read by the next ExecuteQuery.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            AddQuery(() =>
            {
                clientObject.Refresh();
                Retrieve(clientObject, retrievals);
            });
        }

        /// <summary>
        /// Registers a query; the returned sequence is filled by the next ExecuteQuery.
        /// </summary>
        public IEnumerable<T> LoadQuery<T>(IQueryable<T> clientObjects) where T : ClientObject
        {
            List<T> result = new List<T>();
            AddQuery(() =>
            {
                IncludeQuery<T> include = clientObjects as IncludeQuery<T>;
                IQueryable<T> source = include != null ? include.Source : clientObjects;
                ClientObject collection = source as ClientObject;
                if (collection != null)
                {
                    collection.Refresh();
                }
                result.Clear();
                result.AddRange(source);
                if (include != null)
                {
                    foreach (T item in result)
                    {
                        Retrieve(item, include.Retrievals);
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Reads each requested member now; members that are client objects are loaded as well.
        /// </summary>
        private static void Retrieve<T>(T clientObject, Expression<Func<T, object>>[] retrievals)
        {
            foreach (Expression<Func<T, object>> retrieval in retrievals)
            {
                ClientObject member = retrieval.Compile()(clientObject) as ClientObject;
                if (member != null)
                {
                    member.Refresh();
                }
            }
        }

        /// <summary>
        /// A new proxy of type T over the same server object.
        /// </summary>
        public T CastTo<T>(ClientObject obj) where T : ClientObject
        {
            T result = (T)Activator.CreateInstance(typeof(T), true);
            result.Init(this, () => obj.ServerObject);
            return result;
        }

        /// <summary>
        /// Runs every queued operation in order. An error outside an exception handling scope stops
        /// the batch and is thrown as a ServerException; inside a scope it is recorded in the scope
        /// and the rest of that scope's try block is skipped.
        /// </summary>
        public virtual void ExecuteQuery()
        {
            EventHandler<WebRequestEventArgs> handler = ExecutingWebRequest;
            if (handler != null)
            {
                handler(this, new WebRequestEventArgs(new WebRequestExecutor(url, Credentials)));
            }
            OnQuerySent();
            PendingAction[] actions = pending.ToArray();
            pending.Clear();
            foreach (PendingAction action in actions)
            {
                if (action.Scope != null && action.Scope.HasException != action.InCatch)
                {
                    continue;
                }
                try
                {
                    action.Run();
                }
                catch (Exception ex)
                {
                    ArgumentException argumentException = ex as ArgumentException;
                    ServerException serverException = ex as ServerException ?? new ServerException(ex.Message, ex.HResult, argumentException != null ? argumentException.ParamName : null);
                    if (action.Scope == null || action.InCatch)
                    {
                        throw serverException;
                    }
                    action.Scope.SetError(serverException);
                }
            }
        }

        /// <summary>
        /// Takes what the server reports with every response (its version).
        /// </summary>
        internal virtual void OnQuerySent()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        internal virtual void Dispose(bool disposing)
        {
        }

        private class PendingAction
        {
            public Action Run;
            public ExceptionHandlingScope Scope;
            public bool InCatch;
        }
    }

    /// <summary>
    /// The context for one site URL. The site collection is created in memory the first time its URL
    /// is opened.
    /// </summary>
    public class ClientContext : ClientRuntimeContext
    {
        private SPSite spSite;
        private SPWeb spWeb;
        private Site site;
        private Web web;

        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
        }

        public Site Site
        {
            get
            {
                if (site == null)
                {
                    site = new Site();
                    site.Init(this, () => OpenSite());
                }
                return site;
            }
        }

        public Web Web
        {
            get
            {
                if (web == null)
                {
                    web = new Web();
                    web.Init(this, () =>
                    {
                        if (spWeb == null)
                        {
                            spWeb = OpenSite().OpenWeb();
                        }
                        return spWeb;
                    });
                }
                return web;
            }
        }

        private SPSite OpenSite()
        {
            if (spSite == null)
            {
                spSite = SPSite.OpenFromClient(Url);
                // The site's lists.asmx web service is answered in the process as well.
                ListsWebService.Register(Url);
            }
            return spSite;
        }

        internal override void OnQuerySent()
        {
            ServerVersion = OpenSite().WebApplication.Farm.BuildVersion;
        }

        internal override void Dispose(bool disposing)
        {
            if (spWeb != null)
            {
                spWeb.Dispose();
            }
            if (spSite != null)
            {
                spSite.Dispose();
            }
        }
    }

    #endregion

    #region Objects and collections

    /// <summary>
    /// A proxy for one server object, found when it is first needed (normally inside ExecuteQuery).
    /// </summary>
    public class ClientObject
    {
        private Func<object> resolve;
        private object serverObject;

        public ClientRuntimeContext Context { get; private set; }

        internal void Init(ClientRuntimeContext context, Func<object> resolve)
        {
            Context = context;
            this.resolve = resolve;
        }

        /// <summary>
        /// Binds the proxy to a server object created by a queued operation.
        /// </summary>
        internal void Bind(object server)
        {
            serverObject = server;
        }

        internal object ServerObject
        {
            get
            {
                if (serverObject == null)
                {
                    if (resolve == null)
                    {
                        throw new ServerException("The object has not been created on the server.", -1, null);
                    }
                    serverObject = resolve();
                }
                return serverObject;
            }
        }

        /// <summary>
        /// Reads the object's state from the server; collections refill their items.
        /// </summary>
        internal virtual void Refresh()
        {
            object unused = ServerObject;
        }

        /// <summary>
        /// Makes a proxy of type T in the same context, found by resolve when first needed.
        /// </summary>
        internal T Child<T>(Func<object> resolve) where T : ClientObject
        {
            T child = (T)Activator.CreateInstance(typeof(T), true);
            child.Init(Context, resolve);
            return child;
        }

        /// <summary>
        /// Makes a proxy of type T in the same context over a server object already found.
        /// </summary>
        internal T Wrap<T>(object server) where T : ClientObject
        {
            T child = (T)Activator.CreateInstance(typeof(T), true);
            child.Init(Context, null);
            child.Bind(server);
            return child;
        }
    }

    public class ClientObjectCollection : ClientObject, IEnumerable
    {
        internal IList Items;

        /// <summary>
        /// Fills the items the first time they are read without a Load.
        /// </summary>
        internal IList LoadedItems
        {
            get
            {
                if (Items == null)
                {
                    Refresh();
                }
                return Items;
            }
        }

        public int Count
        {
            get { return LoadedItems.Count; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return LoadedItems.GetEnumerator();
        }
    }

    /// <summary>
    /// A loaded collection; ExecuteQuery fills it from the server by calling FetchItems.
    /// </summary>
    public abstract class ClientObjectCollection<T> : ClientObjectCollection, IEnumerable<T>, IQueryable<T>
    {
        internal override void Refresh()
        {
            Items = FetchItems().ToList();
        }

        internal abstract IEnumerable<T> FetchItems();

        internal List<T> TypedItems
        {
            get { return (List<T>)LoadedItems; }
        }

        public T this[int index]
        {
            get { return TypedItems[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return TypedItems.GetEnumerator();
        }

        Type IQueryable.ElementType
        {
            get { return typeof(T); }
        }

        Expression IQueryable.Expression
        {
            get { return ((IQueryable)new EnumerableQuery<T>(TypedItems)).Expression; }
        }

        IQueryProvider IQueryable.Provider
        {
            get { return ((IQueryable)new EnumerableQuery<T>(TypedItems)).Provider; }
        }
    }

    public static class ClientObjectQueryableExtension
    {
        /// <summary>
        /// The same query, with members to read for each object when LoadQuery runs it.
        /// </summary>
        public static IQueryable<TSource> Include<TSource>(this IQueryable<TSource> clientObjects, params Expression<Func<TSource, object>>[] retrievals) where TSource : ClientObject
        {
            return new IncludeQuery<TSource>(clientObjects, retrievals);
        }
    }

    internal class IncludeQuery<T> : IQueryable<T>
    {
        internal readonly IQueryable<T> Source;
        internal readonly Expression<Func<T, object>>[] Retrievals;

        internal IncludeQuery(IQueryable<T> source, Expression<Func<T, object>>[] retrievals)
        {
            Source = source;
            Retrievals = retrievals;
        }

        public Type ElementType
        {
            get { return Source.ElementType; }
        }

        public Expression Expression
        {
            get { return Source.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return Source.Provider; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Source.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    #endregion

    #region Errors and scopes

    /// <summary>
    /// An error reported by the server while a query ran.
    /// </summary>
    public class ServerException : Exception
    {
        internal ServerException(string message, int serverErrorCode, string serverErrorValue) : base(message)
        {
            ServerErrorCode = serverErrorCode;
            ServerErrorValue = serverErrorValue;
        }

        public int ServerErrorCode { get; private set; }

        public string ServerErrorValue { get; private set; }
    }

    /// <summary>
    /// Operations queued inside StartTry run until one fails; the failure is recorded here instead of
    /// being thrown, and the operations queued inside StartCatch then run.
    /// </summary>
    public sealed class ExceptionHandlingScope
    {
        private readonly ClientRuntimeContext context;

        public ExceptionHandlingScope(ClientRuntimeContext context)
        {
            this.context = context;
            ServerErrorCode = -1;
        }

        public bool HasException { get; private set; }

        public int ServerErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }

        public string ServerErrorValue { get; private set; }

        internal void SetError(ServerException ex)
        {
            HasException = true;
            ServerErrorCode = ex.ServerErrorCode;
            ErrorMessage = ex.Message;
            ServerErrorValue = ex.ServerErrorValue;
        }

        public IDisposable StartScope()
        {
            ExceptionHandlingScope outer = context.CurrentScope;
            bool outerInCatch = context.CurrentScopeInCatch;
            context.CurrentScope = this;
            context.CurrentScopeInCatch = false;
            return new ScopeBlock(() =>
            {
                context.CurrentScope = outer;
                context.CurrentScopeInCatch = outerInCatch;
            });
        }

        public IDisposable StartTry()
        {
            context.CurrentScopeInCatch = false;
            return new ScopeBlock(() => { });
        }

        public IDisposable StartCatch()
        {
            context.CurrentScopeInCatch = true;
            return new ScopeBlock(() => context.CurrentScopeInCatch = false);
        }

        private class ScopeBlock : IDisposable
        {
            private readonly Action end;

            public ScopeBlock(Action end)
            {
                this.end = end;
            }

            public void Dispose()
            {
                end();
            }
        }
    }

    #endregion

    #region Web requests

    public class WebRequestEventArgs : EventArgs
    {
        internal WebRequestEventArgs(WebRequestExecutor webRequestExecutor)
        {
            WebRequestExecutor = webRequestExecutor;
        }

        public WebRequestExecutor WebRequestExecutor { get; private set; }
    }

    /// <summary>
    /// The request a query would be sent with; it is built but never sent.
    /// </summary>
    public class WebRequestExecutor
    {
        internal WebRequestExecutor(string url, ICredentials credentials)
        {
            WebRequest = (HttpWebRequest)System.Net.WebRequest.Create(url.TrimEnd('/') + "/_vti_bin/client.svc/ProcessQuery");
            WebRequest.Credentials = credentials;
        }

        public HttpWebRequest WebRequest { get; private set; }
    }

    #endregion
}
