/*
 * Certificate validator that tries the validators in its list in order and accepts a certificate
 * as soon as one of them accepts it. A SecurityTokenValidationException from one validator only
 * moves on to the next, while other exceptions propagate. When the list is empty or every
 * validator rejects, it throws.
 */
namespace Dralevio.Longinus.Common.WcfHost
{
    using System.Collections.Generic;
    using System.IdentityModel.Selectors;
    using System.IdentityModel.Tokens;
    using System.Security.Cryptography.X509Certificates;

    internal class k_CustomX509CertificateValidator : X509CertificateValidator
    {
        #region Interface X509CertificateValidator

        public override void Validate(X509Certificate2 ak_Certificate)
        {
            foreach (var lk_Validator in this.Validators)
            {
                try
                {
                    lk_Validator.Validate(ak_Certificate);
                    return;
                }
                catch (SecurityTokenValidationException)
                {
                }
            }

            throw new SecurityTokenValidationException(
                "Certificate was not issued by a trusted issuer");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Callers fill this list directly; it is the same list instance for the validator's whole
        /// life.
        /// </summary>
        public List<X509CertificateValidator> Validators
        {
            get
            {
                return this.mk_Validators;
            }
        }

        #endregion

        #region Private Fields

        readonly List<X509CertificateValidator> mk_Validators =
            new List<X509CertificateValidator>();

        #endregion
    }
}
