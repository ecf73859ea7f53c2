using System;
using System.ServiceModel;
using System.Reflection;
using System.Net;
using Dralevio.Longinus.Common;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Dispatcher;

namespace Dralevio.Longinus.Common.WcfHost
{
    /// <summary>
    /// Makes web HTTP endpoints report errors as a JSON body with an HTTP status code instead of
    /// the default fault.
    /// </summary>
    internal class JsonExceptionWebHttpBehavior : WebHttpBehavior
    {
        private class k_ErrorHandler : IErrorHandler
        {
            public bool HandleError(Exception ak_Exception)
            {
                // Returning true marks the error as handled, so WCF does not abort the session or
                // instance context.
                return true;
            }

            /// <summary>
            /// Method generates JSON response containing the error information 
            /// in message property 'Fault' and sets the HttpStatusCode to the neccessary comparison
            /// to the exception.
            /// </summary>
            /// <param name="ak_Exception"></param>
            /// <param name="ak_MessageVersion"></param>
            /// <param name="ak_FaultMessage"></param>
            public void ProvideFault(Exception ak_Exception, MessageVersion ak_MessageVersion, ref Message ak_FaultMessage)
            {
                // Source is only a fallback. When TargetSite is known, its declaring type replaces
                // SourceClass.
                k_ExceptionInfo e_info = new k_ExceptionInfo { Message = ak_Exception.Message, SourceClass = ak_Exception.Source, Type = ak_Exception.GetType().ToString() };

                MethodBase e_MethodBase = ak_Exception.TargetSite;
                if (e_MethodBase != null)
                {
                    e_info.SourceClass = e_MethodBase.DeclaringType.ToString();
                    e_info.SourceMethod = e_MethodBase.ToString();
                }

                // Use the JsonSerializer to create a fault Message.  The message
                // will be constructed using the error data.
                ak_FaultMessage = Message.CreateMessage(ak_MessageVersion, "", e_info, new DataContractJsonSerializer(typeof(k_ExceptionInfo)));

                // Indicate that the JSON should be treated as the message body 
                // using the raw mapper.
                WebBodyFormatMessageProperty json_prop = new WebBodyFormatMessageProperty(WebContentFormat.Json);
                // Without this property the web encoder would not write the body as JSON. The
                // status mapping below uses "is", so ArgumentNullException and other subclasses of
                // ArgumentException also get 400.
                ak_FaultMessage.Properties.Add(WebBodyFormatMessageProperty.Name, json_prop);

                // Determine the correct HTTP status code to use
                HttpStatusCode status = ak_Exception is System.ArgumentException ? HttpStatusCode.BadRequest : HttpStatusCode.InternalServerError;

                // use just the first line of the error message
                string status_msg = ak_Exception.Message;
                // For example, "Bad id\r\nat X" gives "Bad id". A message that starts with a line
                // break (index 0) is kept whole.
                int returnIndex = ak_Exception.Message.IndexOfAny(new char[] { '\r', '\n' });
                if (returnIndex > 0) status_msg = status_msg.Substring(0, returnIndex);

                // The ErorrHandler has no other way of modifying the HTTP status code than through the 
                // the HttpResponseMessageProperty object.
                HttpResponseMessageProperty httpResponse = new HttpResponseMessageProperty
                {
                    StatusCode = status,
                    StatusDescription = status_msg
                };

                ak_FaultMessage.Properties.Add(HttpResponseMessageProperty.Name, httpResponse);
            }
        }

        protected override void AddServerErrorHandlers(ServiceEndpoint ak_ServiceEndpoint, EndpointDispatcher ak_EndpointDispatcher)
        {
            // Clearing first removes the handlers the base class added. This leaves this handler
            // as the only one on the channel dispatcher, including for any other endpoint that
            // shares it.
            ak_EndpointDispatcher.ChannelDispatcher.ErrorHandlers.Clear();
            ak_EndpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new k_ErrorHandler());
        }
    }
}
