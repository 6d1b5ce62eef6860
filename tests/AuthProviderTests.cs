/*
 * Checks that GAuthProvider.Verifi accepts a CMS envelope signed by a certificate that chains to
 * the test CA, returning the signed text and the signer, and that it refuses altered content or a
 * certificate from another CA. Each test adds the CA to the current user's root store for its
 * duration through GTrustedCa. It then signs text with a key from a test PFX via Sign and passes
 * the Base64 envelope to Verifi with revocation checking turned off.
 */
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Telvovio.Security.Service;
using Telvovio.WsDms.Engine;
using Xunit;

namespace Telvovio.WsDms.Tests
{
    public class AuthProviderTests
    {
        /// <summary>
        /// Podepise text certifikatem (CMS s pripojenym obsahem), Base64
        /// </summary>
        public static string Sign(string sText, X509Certificate2 oCert)
        {
            // The content is embedded in the envelope rather than detached, so Verifi can hand
            // back the text and the tampering test can find it inside the encoded bytes.
            SignedCms cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(sText)));
            cms.ComputeSignature(new CmsSigner(oCert));
            return Convert.ToBase64String(cms.Encode());
        }

        private static bool Verifi(string sLoginData, out string sData, out GCertificate oCert, out string sError)
        {
            // NoCheck means no revocation data is needed for the test certificates, and
            // EndCertificateOnly limits the revocation flag to the signer's own certificate.
            return new GAuthProvider().Verifi(sLoginData, X509RevocationFlag.EndCertificateOnly, X509RevocationMode.NoCheck, out sData, out oCert, out sError);
        }

        [Fact]
        public void Verifi_GoodSignatureOfTrustedUser_ReturnsContentAndSigner()
        {
            using (new GTrustedCa())
            {
                X509Certificate2 oUser = GTestEnv.LoadCert("user.pfx");
                string sData, sError;
                GCertificate oCert;
                Assert.True(Verifi(Sign("hello-123", oUser), out sData, out oCert, out sError), sError);
                Assert.Equal("hello-123", sData);
                Assert.Equal(oUser.Thumbprint, oCert.Thumbprint);
            }
        }

        [Fact]
        public void Verifi_TamperedContent_Refused()
        {
            using (new GTrustedCa())
            {
                byte[] aSigned = Convert.FromBase64String(Sign("hello-123", GTestEnv.LoadCert("user.pfx")));
                // Searching an ASCII view of the encoded bytes finds the embedded content.
                // Replacing its first byte with 'j' breaks the signature while the envelope still
                // parses, so the failure comes from verification and not from decoding.
                int iPos = Encoding.ASCII.GetString(aSigned).IndexOf("hello-123");
                aSigned[iPos] = (byte)'j';
                string sData, sError;
                GCertificate oCert;
                Assert.False(Verifi(Convert.ToBase64String(aSigned), out sData, out oCert, out sError));
                Assert.StartsWith("Nepodařilo se ověřit podepsanou obálku.", sError);
            }
        }

        [Fact]
        public void Verifi_CertificateOfUntrustedCa_Refused()
        {
            using (new GTrustedCa())
            {
                string sData, sError;
                GCertificate oCert;
                Assert.False(Verifi(Sign("hello-123", GTestEnv.LoadCert("rogue.pfx")), out sData, out oCert, out sError));
                Assert.StartsWith("Nepodařilo se ověřit certifikát [ CN=WsDMS Rogue User ]", sError);
            }
        }
    }
}
