using System;
using System.Net;
using System.Net.Sockets;
using NLog;

namespace Dralevio.Longinus.Common.Networking
{
	/// <summary>
	/// Helper class to find free ports.
	/// </summary>
	public class k_PortHelper :
	 IPortHelper       
	{
		#region Fields
		    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		    /// <summary>
		    /// Maximum number of tries to get a free port
		    /// from the operating system.
		    /// </summary>
		    private const int MI_MAX_TRIES = 5;
		#endregion
		
		#region Methods
		    /// <summary>
		    /// Gets a random available port for the given protocol.
		    /// </summary>
		    /// <param name="ae_Protocol">The protocol.</param>
		    /// <returns>The random port number.</returns>
		    public int FindPort(e_Protocol ae_Protocol)
		    {
		        // Min and max of 0 skip the random choice and bind port 0, letting the operating
		        // system pick a free port, with up to 5 tries.
		        return FindPort(ae_Protocol, MI_MAX_TRIES, 0, 0);
		    }

		    /// <summary>
		    /// Finds a random port in the given range.
		    /// </summary>
		    /// <param name="ai_PortMin">Minimum port.</param>
		    /// <param name="ai_PortMax">Maximum port.</param>
		    /// <returns>The port found.</returns>
		    public int FindPort(e_Protocol ae_Protocol, int ai_PortMin, int ai_PortMax)
		    {
		        // One try per port of range width, e.g. 5000..5010 gives 10 tries. Random picks
		        // can repeat, so not every port is necessarily tried. Equal or reversed bounds
		        // give 1 try.
		        var li_MaxTries = ai_PortMax - ai_PortMin > 0 ? ai_PortMax - ai_PortMin : 1;
		        return FindPort(ae_Protocol, li_MaxTries, ai_PortMin, ai_PortMax);
		    }    

		    /// <summary>
		    /// Get a random port in the given range.
		    /// </summary>
		    /// <remarks>
		    /// This function checks, if the port is available at the moment of checking.
		    /// Take into account, that another application could allocate this port
		    /// after the check before return and the process fails.
		    /// </remarks>
		    private int FindPort(e_Protocol ae_Protocol, int ai_MaxTries, int ai_PortMin, int ai_PortMax)
		    {
		        if (ai_MaxTries < 1)
		        {
		            throw new ArgumentException("Max tries must be greater than 0.", "ai_MaxTries");
		        }

		        Random lk_Rand = null;
		        // With equal bounds every try uses ai_PortMin.
		        if (ai_PortMin != ai_PortMax)
		        {
		            lk_Rand = new Random(Environment.TickCount);
		        }

				var li_Port = ai_PortMin;
		        Exception r_Exception = null;
		        var li_Counter = 0;
		        while (li_Counter++ < ai_MaxTries)
		        {
		            try
		            {
		                // The upper bound of Random.Next is exclusive. For 5000..5010 the
		                // candidates are 5000 to 5009, and ai_PortMax itself is never chosen.
		                li_Port = lk_Rand != null ? lk_Rand.Next(ai_PortMin, ai_PortMax) : ai_PortMin;
		                if (ae_Protocol == e_Protocol.Udp)
		                {
		                    using (var lk_Client = new UdpClient(new IPEndPoint(IPAddress.Any, li_Port)))
		                    {
		                        return ((IPEndPoint)lk_Client.Client.LocalEndPoint).Port;
		                    }
		                }
                        var lk_Listener = new TcpListener(IPAddress.Any, li_Port);
                        lk_Listener.Start(0);
                        // Reads the port actually bound, which differs from the request when port
                        // 0 was asked for.
                        li_Port = ((IPEndPoint)lk_Listener.LocalEndpoint).Port;
                        lk_Listener.Stop();
                        return li_Port;
		            }
		            catch (Exception lk_Exception)
		            {
		                r_Exception = lk_Exception;
		            }
		        }
		        if (r_Exception != null)
		        {
		            // Thrown only when every try failed. It carries the last failure.
		            throw r_Exception;
		        }

		        return li_Port;
		    }    
		#endregion
	}
}
