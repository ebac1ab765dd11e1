namespace JaldaFen.ProceedureDialog.MsOnlineClaims
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Security;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;  
	[System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.xmlsoap.org/ws/2005/02/trust", ConfigurationName="JaldaFen.ProceedureDialog.MsOnlineClaims.IWSTrustFeb2005Contract")]
	public interface IWSTrustFeb2005Contract
	{
		
		[System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue", ReplyAction="http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/IssueFinal")]
		System.IAsyncResult BeginIssue(System.ServiceModel.Channels.Message request, System.AsyncCallback callback, object state);
		
		System.ServiceModel.Channels.Message EndIssue(System.IAsyncResult result);
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
	public class WSTrustFeb2005ContractClient : System.ServiceModel.ClientBase<IWSTrustFeb2005Contract>, IWSTrustFeb2005Contract
	{
		
		public WSTrustFeb2005ContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(binding, remoteAddress)
		{
		}
		
		public System.IAsyncResult BeginIssue(System.ServiceModel.Channels.Message request, System.AsyncCallback callback, object state)
		{
			return base.Channel.BeginIssue(request, callback, state);
		}
		
		public System.ServiceModel.Channels.Message EndIssue(System.IAsyncResult asyncResult)
		{
			return base.Channel.EndIssue(asyncResult);
		}
		
	}
}
