using System;
using System.Security.Cryptography;

namespace Assinaturas
{
    /// <summary>
    /// Chaves RSA (1024 bits) embutidas, uma por natureza. Cada lista é indexada pela natureza, e
    /// a mesma chave está em PEM (para o OpenSSL) e em XML (para o RSACryptoServiceProvider).
    /// </summary>
    class Chaves
    {
        public enum NaturezaE { ActivexC };

        //Chaves por natureza: ActivexC
        private static readonly string[] laPrivadas_PemC =
        {
            @"-----BEGIN RSA PRIVATE KEY-----
MIICXQIBAAKBgQDHJR+y91rKogKAessiYta1/U09AdajXQ/lXkwQNI33D2GPQl0v
MS4uY0hbIyzStKgkGdOTJUENLBVCx++xfCYvgjKmEwsYhJsH/ugkSmJtDYB8/3NJ
fmzA9NRijdJ0MqO2gXmh/kmA0MnT86xNPTLGyIuaAaTH/vfjqaH5YxCsnwIDAQAB
AoGAdMRMuOgWYTfrVaAqWWgw0xbJ4hqg2rrnZisLWHkoQJPRNWnJL7GbjXGDbITM
dGOfL0PBbcbrRKjzcmu/HIdZ73lBQ0DXMWkd1pBTsnkXrheg59IbXl3rpXopXsAY
tzSL9ty1+c9Qr8evf6SgZhc3GJPdUu2JkXWbRYrqS4tnQpECQQD5h9fRYRyS/vv+
YxlM8f85qlPNHpCJzm2QQG7VomiIAXCDDvBRi3i1aVo1pJpVGhvf8bStFzkSt9fP
lnCMDCCnAkEAzE7d8CiIk4AwSDbW2RqMVKVg/045URLH/f9seLIlOhCzIDvsZ6XI
CvdvE1z19kj+uSe5YdIA5su6InY+PABbSQJBAI07Eq7CPS8BvNTFeBtx2JflzJqL
Exm8SYzcux6VVn6r+edjvCcbPo3G/DTiXiuOpHpCzpUtULNEdJRcvIS3lH8CQFgh
VR85fOCTlUAxV7BDAXGp/RNkPNk6DscEHVhbEC/h8ELhVnLHUmlYnrNtkDPy/N4F
wrPtkLH+A4bGFsZvKPECQQCyln+3Z2z+HGWFQDwW0LOEV+Oi6182nSPakTYMT+Cb
tum4m2b2cjE1x1LzuXGC2BpAiWB+BQ9XmOptBusxtHCT
-----END RSA PRIVATE KEY-----"
        };

        private static readonly string[] laPrivadas_XMLC =
        {
            "<RSAKeyValue><Modulus>xyUfsvdayqICgHrLImLWtf1NPQHWo10P5V5MEDSN9w9hj0JdLzEuLmNIWyMs0rSoJBnTkyVBDSwVQsfvsXwmL4IyphMLGISbB/7oJEpibQ2AfP9zSX5swPTUYo3SdDKjtoF5of5JgNDJ0/OsTT0yxsiLmgGkx/7346mh+WMQrJ8=</Modulus><Exponent>AQAB</Exponent><P>+YfX0WEckv77/mMZTPH/OapTzR6Qic5tkEBu1aJoiAFwgw7wUYt4tWlaNaSaVRob3/G0rRc5ErfXz5ZwjAwgpw==</P><Q>zE7d8CiIk4AwSDbW2RqMVKVg/045URLH/f9seLIlOhCzIDvsZ6XICvdvE1z19kj+uSe5YdIA5su6InY+PABbSQ==</Q><DP>jTsSrsI9LwG81MV4G3HYl+XMmosTGbxJjNy7HpVWfqv552O8Jxs+jcb8NOJeK46kekLOlS1Qs0R0lFy8hLeUfw==</DP><DQ>WCFVHzl84JOVQDFXsEMBcan9E2Q82ToOxwQdWFsQL+HwQuFWcsdSaVies22QM/L83gXCs+2Qsf4DhsYWxm8o8Q==</DQ><InverseQ>spZ/t2ds/hxlhUA8FtCzhFfjoutfNp0j2pE2DE/gm7bpuJtm9nIxNcdS87lxgtgaQIlgfgUPV5jqbQbrMbRwkw==</InverseQ><D>dMRMuOgWYTfrVaAqWWgw0xbJ4hqg2rrnZisLWHkoQJPRNWnJL7GbjXGDbITMdGOfL0PBbcbrRKjzcmu/HIdZ73lBQ0DXMWkd1pBTsnkXrheg59IbXl3rpXopXsAYtzSL9ty1+c9Qr8evf6SgZhc3GJPdUu2JkXWbRYrqS4tnQpE=</D></RSAKeyValue>"
        };

        private static readonly string[] laPublicas_PemC =
        {
            @"-----BEGIN PUBLIC KEY-----
MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDHJR+y91rKogKAessiYta1/U09
AdajXQ/lXkwQNI33D2GPQl0vMS4uY0hbIyzStKgkGdOTJUENLBVCx++xfCYvgjKm
EwsYhJsH/ugkSmJtDYB8/3NJfmzA9NRijdJ0MqO2gXmh/kmA0MnT86xNPTLGyIua
AaTH/vfjqaH5YxCsnwIDAQAB
-----END PUBLIC KEY-----"
        };

        private static readonly string[] laPublicas_XMLC =
        {
            "<RSAKeyValue><Modulus>xyUfsvdayqICgHrLImLWtf1NPQHWo10P5V5MEDSN9w9hj0JdLzEuLmNIWyMs0rSoJBnTkyVBDSwVQsfvsXwmL4IyphMLGISbB/7oJEpibQ2AfP9zSX5swPTUYo3SdDKjtoF5of5JgNDJ0/OsTT0yxsiLmgGkx/7346mh+WMQrJ8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"
        };


        internal class Pem
        {
            private string[] laPemM;
            private string[] laXMLM;

            private NaturezaE enNaturezaM = NaturezaE.ActivexC;


            private Pem(string[] laPemP, string[] laXMLP)
            {
                laPemM = laPemP;
                laXMLM = laXMLP;
            }

            public NaturezaE Natureza
            {
                set
                {
                    this.enNaturezaM = value;
                }
            }

            public string Chave()
            {
                return laPemM[(int)enNaturezaM];
            }

            public RSACryptoServiceProvider RSA(int inTamanhoP)
            {
                RSACryptoServiceProvider oRSA = new RSACryptoServiceProvider(inTamanhoP);

                oRSA.FromXmlString(laXMLM[(int)enNaturezaM]);

                return oRSA;
            }


            internal class Privada : Pem
            {
                public Privada() : base(laPrivadas_PemC, laPrivadas_XMLC)
                {
                }
            }

            internal class Publica : Pem
            {
                public Publica() : base(laPublicas_PemC, laPublicas_XMLC)
                {
                }
            }
        }
    }
}
