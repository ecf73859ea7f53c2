/*
 * Installs a process-wide server certificate callback that accepts a certificate only when TLS
 * reports no policy errors, and clears it again on disposal. Dispose resets the global callback
 * only after this instance's Initialize installed it.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Dralevio.Common.Components;

namespace Dralevio.Longinus.Common.ServicePointManager
{
  internal class k_ServicePointManagerComponent : IComponent, IServiceLocator, IDisposable
  {
    private bool mb_RemoveCertificateValidationCallback;

    public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
    {
      // Stops if any callback is already set, so another component's callback is never chained or
      // overwritten.
      if (System.Net.ServicePointManager.ServerCertificateValidationCallback != null)
      {
        throw new Exception("Server certificate validation callback already defined");
      }

      System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
      mb_RemoveCertificateValidationCallback = true;
    }

    private static Boolean ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      // Any name, chain or availability error rejects the certificate.
      return sslPolicyErrors == SslPolicyErrors.None;
    }

    public object FindService(Type ak_Type)
    {
      // Offers no services, so every lookup yields null.
      return null;
    }

    public void Dispose()
    {
      if (mb_RemoveCertificateValidationCallback)
      {
        // Assigns null instead of unsubscribing, which drops the whole delegate.
        System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
      }

      mb_RemoveCertificateValidationCallback = false;
    }
  }
}
