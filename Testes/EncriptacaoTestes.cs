using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace Assinaturas
{
    public class EncriptacaoTestes
    {
        internal static string Dados(string teFicheiroP)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dados", teFicheiroP);
        }

        private static string Desencriptar_AES(byte[] byChaveP, string teBase64P)
        {
            Aes oAES = Aes.Create();
            oAES.Mode = CipherMode.ECB;

            byte[] byDados = Convert.FromBase64String(teBase64P);
            return Encoding.UTF8.GetString(oAES.CreateDecryptor(byChaveP, new byte[16]).TransformFinalBlock(byDados, 0, byDados.Length));
        }

        [Fact]
        public void Encriptar_Dados_Cabecalho_WS()
        {
            OperacaoI oOperacao = new Operacao();

            Assert.True(oOperacao.Encriptar_Dados_Cabecalho_WS(Dados("Cabecalho.cer"), "Chave de teste"));

            X509Certificate2 oCertificado = new X509Certificate2(Dados("Cabecalho.pfx"), "Testes");
            byte[] byChave_Simetrica = ((RSACryptoServiceProvider)oCertificado.PrivateKey).Decrypt(Convert.FromBase64String(oOperacao.Chave_Simetrica_Encriptada_Base64()), false);

            Assert.Equal(16, byChave_Simetrica.Length);
            Assert.Equal("Chave de teste", Desencriptar_AES(byChave_Simetrica, oOperacao.Chave_Encriptada_Base64()));

            DateTime dtData = DateTime.ParseExact(Desencriptar_AES(byChave_Simetrica, oOperacao.Data_Encriptada_Base64()), "yyyy-MM-ddTHH:mm:ss.ffZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            Assert.InRange((DateTime.UtcNow - dtData).TotalSeconds, -60, 60);
        }
    }
}
