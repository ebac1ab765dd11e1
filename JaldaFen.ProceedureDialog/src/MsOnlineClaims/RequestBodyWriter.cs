/*
 * Supplies a WCF message body that serializes a WS-Trust RequestSecurityToken with the given
 * serializer at the moment the message is written.
 */
using System;
using System.ServiceModel.Channels;
using System.Xml;
using System.IdentityModel.Protocols.WSTrust;


namespace JaldaFen.ProceedureDialog.MsOnlineClaims
{
    class RequestBodyWriter : BodyWriter
    {
        WSTrustRequestSerializer _serializer;
        RequestSecurityToken _rst;

            public RequestBodyWriter( WSTrustRequestSerializer serializer, RequestSecurityToken rst)
            : base(false)
            {
                // The serializer is required; rst is stored as given.
                if (serializer == null)
                {
                    throw new ArgumentNullException("serializer");
                }


                _serializer = serializer;
                _rst = rst;
            }
            
            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                // Uses a new default serialization context on each write.
                _serializer.WriteXml(_rst, writer, new WSTrustSerializationContext());
            }
    }
}
