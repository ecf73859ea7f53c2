/*
 * Holds an IP address and port with optional certificate binding data (hash, store name,
 * application Guid); only the setters are private, so values are fixed once a constructor runs.
 */
using System;
using System.Net;

namespace Dralevio.Common.Tools
{
	public class SslCertificateInfo
	{
		public IPAddress Address { get; private set; }
		public ushort Port { get; private set; }
		public Guid AppId { get; private set; }
		public byte[] CertificateHash { get; private set; }
		public string CertificateStoreName { get; private set; }

		public SslCertificateInfo(IPAddress address, ushort port)
		{
			if (address == null) throw new ArgumentNullException("address");

			Port = port;
			Address = address;
			// The address-only form leaves CertificateHash null and AppId Guid.Empty, but sets the
			// store name to empty rather than null.
			CertificateStoreName = string.Empty;
		}

		public SslCertificateInfo(IPAddress address, ushort port, byte[] certificateHash,
			string certificateStoreName, Guid appId)
		{
			if (address == null) throw new ArgumentNullException("address");

			Port = port;
			Address = address;
			CertificateStoreName = certificateStoreName;
			AppId = appId;
			CertificateHash = certificateHash;
		}

		/// <summary>
		/// Leaves every property at its default, including a null Address, so the null check is
		/// skipped.
		/// </summary>
		public SslCertificateInfo(){}
	}
}
