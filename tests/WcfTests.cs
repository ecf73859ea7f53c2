/*
 * Hosts a small calculator service over HTTP with k_WcfHost and calls it with raw HttpWebRequest.
 * The tests check JSON results, JSON error bodies and status codes. They also check that the
 * component loader can start the host component with its HTTP binding read from a configuration
 * file. Each test gets its own host on a port found free just before, and Dispose closes it. Send
 * returns error responses instead of throwing, so the status of a failing call can be asserted.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Configuration;
using Dralevio.Longinus.Common.WcfHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Data contract for Add: A and B come in, Total is filled in, and the same object is returned.
    /// </summary>
    [DataContract]
    public class k_Sum
    {
        [DataMember] public int A { get; set; }
        [DataMember] public int B { get; set; }
        [DataMember] public int Total { get; set; }
    }

    [ServiceContract]
    public interface ICalcService
    {
        /// <summary>
        /// The UriTemplate binds the text query parameter to as_Text.
        /// </summary>
        [OperationContract, WebGet(UriTemplate = "echo?text={as_Text}")]
        string Echo(string as_Text);

        /// <summary>
        /// With no UriTemplate, the operation is reached at its own name, Add, and takes its one
        /// argument from the JSON body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        k_Sum Add(k_Sum ak_Sum);

        [OperationContract, WebGet(UriTemplate = "fail?kind={as_Kind}")]
        string Fail(string as_Kind);
    }

    /// <summary>
    /// Single instance mode serves every call from the one k_CalcService object handed to the host.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class k_CalcService : ICalcService
    {
        public string Echo(string as_Text)
        {
            return as_Text.ToUpperInvariant();
        }

        public k_Sum Add(k_Sum ak_Sum)
        {
            ak_Sum.Total = ak_Sum.A + ak_Sum.B;
            return ak_Sum;
        }

        /// <summary>
        /// "arg" throws ArgumentException with a two-line message, and anything else throws
        /// InvalidOperationException; the host turns both into HTTP errors.
        /// </summary>
        public string Fail(string as_Kind)
        {
            if (as_Kind == "arg")
            {
                throw new ArgumentException("Bad kind\nsecond line");
            }
            throw new InvalidOperationException("Broken");
        }
    }

    public class WcfTests : IDisposable
    {
        private readonly int mi_Port;
        private readonly k_WcfHost mk_Host;

        /// <summary>
        /// Binding port 0 lets the system pick a free loopback port, which is read and released for
        /// the host to take.
        /// </summary>
        private static int FreePort()
        {
            var lk_Listener = new TcpListener(IPAddress.Loopback, 0);
            lk_Listener.Start();
            var li_Port = ((IPEndPoint)lk_Listener.LocalEndpoint).Port;
            lk_Listener.Stop();
            return li_Port;
        }

        public WcfTests()
        {
            mi_Port = FreePort();

            // HTTP only, no pipe: the internal directory service then has no active binding.
            mk_Host = new k_WcfHost(new k_WcfHostArguments
            {
                HostBaseName = "Test",
                HttpBinding = new k_HttpBindingArguments { Address = "127.0.0.1", Port = mi_Port }
            });
            // The service is reached under the host base name and then the service name, giving
            // the /Test/Calc/ prefix that Url builds.
            mk_Host.AddHostAndService<ICalcService>(new k_CalcService(), "Calc", new k_ServiceConfig
            {
                HttpSecurityMode = WebHttpSecurityMode.None,
                AuthorizationRequired = false
            });
        }

        public void Dispose()
        {
            mk_Host.Dispose();
        }

        private string Url(string as_Path)
        {
            return "http://127.0.0.1:" + mi_Port + "/Test/Calc/" + as_Path;
        }

        /// <summary>
        /// A WebException for an HTTP error status carries the server's response, and returning it
        /// lets tests read status and body. An exception without a response still propagates.
        /// </summary>
        private static HttpWebResponse Send(HttpWebRequest ak_Request)
        {
            try
            {
                return (HttpWebResponse)ak_Request.GetResponse();
            }
            catch (WebException lk_Ex) when (lk_Ex.Response != null)
            {
                return (HttpWebResponse)lk_Ex.Response;
            }
        }

        private static string Body(HttpWebResponse ak_Response)
        {
            using (var lk_Reader = new StreamReader(ak_Response.GetResponseStream()))
            {
                return lk_Reader.ReadToEnd();
            }
        }

        [Fact]
        public void HostServesGetAndOneArgumentPostAsJson()
        {
            // Services lists the HTTP address with a host placeholder rather than the bound IP and
            // port.
            Assert.Contains(mk_Host.Services, s => s.Binding == e_Binding.Http && s.Address == "http://<host>/Test/Calc");

            using (var lk_Response = Send((HttpWebRequest)WebRequest.Create(Url("echo?text=abc"))))
            {
                Assert.Equal(HttpStatusCode.OK, lk_Response.StatusCode);
                // The string result is serialized as JSON, so the upper-cased text comes back in
                // quotes.
                Assert.Equal("\"ABC\"", Body(lk_Response));
            }

            var lk_Request = (HttpWebRequest)WebRequest.Create(Url("Add"));
            lk_Request.Method = "POST";
            lk_Request.ContentType = "application/json";
            // The body wraps the argument in an object keyed by the parameter name ak_Sum, and 2 +
            // 40 gives Total 42.
            var lk_Data = Encoding.UTF8.GetBytes("{\"ak_Sum\":{\"A\":2,\"B\":40}}");
            using (var lk_Stream = lk_Request.GetRequestStream())
            {
                lk_Stream.Write(lk_Data, 0, lk_Data.Length);
            }
            using (var lk_Response = Send(lk_Request))
            {
                Assert.Equal(HttpStatusCode.OK, lk_Response.StatusCode);
                Assert.Contains("\"Total\":42", Body(lk_Response));
            }
        }

        /// <summary>
        /// ArgumentException maps to 400 and any other exception to 500, and the status description
        /// keeps only the first line of the message.
        /// </summary>
        [Theory]
        [InlineData("arg", HttpStatusCode.BadRequest, "Bad kind", "System.ArgumentException")]
        [InlineData("other", HttpStatusCode.InternalServerError, "Broken", "System.InvalidOperationException")]
        public void ServiceExceptionGivesJsonErrorBody(string as_Kind, HttpStatusCode ae_Status, string as_Description, string as_Type)
        {
            using (var lk_Response = Send((HttpWebRequest)WebRequest.Create(Url("fail?kind=" + as_Kind))))
            {
                Assert.Equal(ae_Status, lk_Response.StatusCode);
                Assert.Equal(as_Description, lk_Response.StatusDescription);
                var ls_Body = Body(lk_Response);
                // The error body is JSON naming the exception type and the service class that
                // threw it.
                Assert.Contains("\"Type\":\"" + as_Type + "\"", ls_Body);
                Assert.Contains("\"SourceClass\":\"Tests.k_CalcService\"", ls_Body);
            }
        }

        [Fact]
        public void HostComponentStartsFromLoaderConfigWithHttpBindingFromConfiguration()
        {
            var ls_Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(ls_Dir);
            var ls_File = Path.Combine(ls_Dir, "app.config");
            var li_Port = FreePort();
            // The configuration file supplies the HTTP port and address, which are read at the
            // path Settings/Http.
            File.WriteAllText(ls_File, "<Settings><Http Port='" + li_Port + "' Address='127.0.0.1'/></Settings>");
            var lk_GST = new k_GlobalServiceTable();
            var lk_Broker = new k_EventBroker();
            // The service table registers itself and the event broker so that components loaded
            // later can find both.
            lk_GST.RegisterService(lk_GST, typeof(IGlobalServiceTable));
            lk_GST.RegisterService(lk_Broker, typeof(IEventBroker));
            var lk_Loader = new k_ComponentLoader(lk_Broker, lk_GST);
            // The loader config declares the Wcf component with base name Comp and an HTTP binding
            // taken from configuration App at path Settings/Http.
            lk_Loader.LoadConfiguration(new StringReader(
                "<Loader.config xmlns='http://schemas.dralevio.com/Pcf/LoaderConfig/2006'><Components>" +
                "<Component Id='Wcf' Type='" + typeof(k_WcfHostComponent).AssemblyQualifiedName + "'><Arguments>" +
                "<HostBaseName>Comp</HostBaseName><HttpBinding ConfigurationName='App' ConfigurationPath='Settings/Http'/>" +
                "</Arguments></Component></Components></Loader.config>"));
            // The Cfg component reads the file into configuration App and maps its Settings/Http
            // element to k_HttpBindingArguments.
            lk_Loader.AddComponent("Cfg", typeof(k_ConfigurationManagerComponent), new k_ConfigurationManagerComponent.k_Arguments
            {
                mk_Configurations = new[] { new k_ConfigurationManagerComponent.r_ConfigurationArguments
                {
                    ms_Name = "App",
                    mk_Elements = new[] { new r_ElementArguments { ms_Path = "Settings/Http", ms_TypeName = typeof(k_HttpBindingArguments).AssemblyQualifiedName } },
                    mk_Readers = new[] { new k_ConfigurationManagerComponent.k_ReaderArguments { ms_Parameters = ls_File } }
                } }
            });
            lk_Loader.AddSet("S");
            // Both components go into set S, which is activated as one.
            lk_Loader.AddComponentToSet("S", "Cfg");
            lk_Loader.AddComponentToSet("S", "Wcf");
            try
            {
                lk_Loader.ActivateSet("S");
                // Once active, the host is published in the service table as IWcfHost and takes
                // services like a host built directly.
                lk_GST.FindThrow<IWcfHost>().AddHostAndService<ICalcService>(new k_CalcService(), "Calc", new k_ServiceConfig
                {
                    HttpSecurityMode = WebHttpSecurityMode.None
                });

                // Port and address come from the file, and the Comp path segment comes from the
                // configured base name.
                using (var lk_Response = Send((HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + li_Port + "/Comp/Calc/echo?text=x")))
                {
                    Assert.Equal("\"X\"", Body(lk_Response));
                }
            }
            finally
            {
                // Switching to the well-known null set deactivates the components, and the assert
                // after the finally checks the host is gone from the service table.
                lk_Loader.ActivateSet("WellKnownSet::Null");
                Directory.Delete(ls_Dir, true);
            }
            Assert.Null(lk_GST.Find<IWcfHost>());
        }
    }
}
