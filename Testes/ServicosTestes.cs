using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Xml;
using Xunit;

namespace Assinaturas
{
    // Correm contra o stand-in de stubs/ (. stubs/iniciar.sh antes de dotnet test)
    public class ServicosTestes
    {
        private const string teDocumentoC = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><doc:envioDocumentoTransporteRequestElem xmlns:doc=\"https://servicos.portaldasfinancas.gov.pt/sgdtws/documentosTransporte/\"><DocumentNumber>GT A/7</DocumentNumber></doc:envioDocumentoTransporteRequestElem></soapenv:Body></soapenv:Envelope>";
        private const string teSerieC = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><registarSerie><serie>A</serie><tipoDoc>FT</tipoDoc></registarSerie></soapenv:Body></soapenv:Envelope>";
        private const string teURL_SeriesC = "https://servicos.portaldasfinancas.gov.pt:722/SeriesWSService";
        private const string teApiC = "http://api.fornecedor.test/v1/";
        private const string teArtigosC = "A;B;C;5;9.90;8.00|D;E;F;1;2.50;2.00";

        private static readonly string teUtilizadorM = Environment.GetEnvironmentVariable("SERVIDOR_UTILIZADOR");
        private static readonly string teChaveM = Environment.GetEnvironmentVariable("SERVIDOR_CHAVE");


        //Pasta do Gestoc com Financas/ e, se pedido, os certificados de cliente
        private static string Pasta(bool loCertificadosP)
        {
            string tePasta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(tePasta, "Financas"));

            if (loCertificadosP)
            {
                foreach (string teFicheiro in Directory.GetFiles(EncriptacaoTestes.Dados("Financas")))
                {
                    File.Copy(teFicheiro, Path.Combine(tePasta, "Financas", Path.GetFileName(teFicheiro)));
                }
            }

            return tePasta + "/";
        }

        private static Dictionary<string, object> Artigos(string teRespostaP, string teMetodoP)
        {
            Dictionary<string, object> loResposta = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(teRespostaP);

            Assert.Equal(teMetodoP, loResposta["method"]);
            return (Dictionary<string, object>)loResposta["articles"];
        }

        private static Dictionary<string, object> Campos(Dictionary<string, object> loNoP, string teNomeP)
        {
            return (Dictionary<string, object>)loNoP[teNomeP];
        }


        [Fact]
        public void Enviar()
        {
            OperacaoI oOperacao = new Operacao();
            string tePasta = Pasta(true);

            Assert.True(oOperacao.Enviar(tePasta, teDocumentoC));

            XmlDocument oResposta = new XmlDocument();
            oResposta.LoadXml(oOperacao.Resposta());
            Assert.Equal("GT A/7", oResposta.GetElementsByTagName("DocumentNumber")[0].InnerText);
            Assert.NotEmpty(oResposta.GetElementsByTagName("ATDocCodeID")[0].InnerText);
            Assert.Equal(teDocumentoC, File.ReadAllText(tePasta + "Financas/Web_Service_Mensagem.xml"));
            Assert.Equal(oOperacao.Resposta(), File.ReadAllText(tePasta + "Financas/Web_Service_Resultado.xml"));
        }

        [Fact]
        public void Enviar_Mensagem_Que_Nao_E_XML()
        {
            OperacaoI oOperacao = new Operacao();
            string tePasta = Pasta(true);

            Assert.False(oOperacao.Enviar(tePasta, "GT A/7"));

            Assert.EndsWith("Nº do Erro: InternalServerError", oOperacao.Resposta());
            Assert.Equal(oOperacao.Resposta(), File.ReadAllText(tePasta + "Financas/Web_Service_Resultado_Erro.xml"));
        }

        [Fact]
        public void ATCUDRegistar()
        {
            OperacaoI oOperacao = new Operacao();

            Assert.True(oOperacao.ATCUDRegistar(teURL_SeriesC, Pasta(true), teSerieC));

            XmlDocument oResposta = new XmlDocument();
            oResposta.LoadXml(oOperacao.ATCUDRegistarResposta());
            Assert.NotEmpty(oResposta.GetElementsByTagName("codValidacaoSerie")[0].InnerText);
        }

        [Fact]
        public void ATCUDRegistar_Sem_Certificado()
        {
            OperacaoI oOperacao = new Operacao();
            string tePasta = Pasta(false);

            Assert.False(oOperacao.ATCUDRegistar(teURL_SeriesC, tePasta, teSerieC));

            Assert.NotEmpty(oOperacao.ATCUDRegistarResposta());
            Assert.Equal(oOperacao.ATCUDRegistarResposta(), File.ReadAllText(tePasta + "Financas/ATCUDRegistar_Resultado_Erro1.xml"));
        }

        [Fact]
        public void RedeInnov_Enviar_Completo()
        {
            OperacaoI oOperacao = new Operacao();
            string tePasta = Pasta(false);

            Assert.True(oOperacao.RedeInnov_Enviar(teUtilizadorM, teChaveM, "completo", teArtigosC, tePasta, teApiC));

            Dictionary<string, object> loArtigos = Artigos(oOperacao.RedeInnov_Resposta(), "upload");
            Assert.Equal(2, loArtigos.Count);
            foreach (Dictionary<string, object> loArtigo in loArtigos.Values)
            {
                Assert.Equal(Campos(loArtigo, "prices")["1"], Campos(loArtigo, "prices")["3"]);
            }
            Assert.Equal("8.00", Campos(Campos(loArtigos, "0"), "prices")["2"]);
            Assert.Single(Directory.GetFiles(tePasta, "Resultado_*.json"));
        }

        [Fact]
        public void RedeInnov_Enviar_Actualizacao_E_Chave_Errada()
        {
            OperacaoI oOperacao = new Operacao();

            Assert.True(oOperacao.RedeInnov_Enviar(teUtilizadorM, teChaveM, "Parcial", teArtigosC, Pasta(false), teApiC));
            string teResposta = oOperacao.RedeInnov_Resposta();
            Assert.Equal("D", Campos(Artigos(teResposta, "update"), "1")["article_id"]);

            Assert.False(oOperacao.RedeInnov_Enviar(teUtilizadorM, teChaveM + "x", "Completo", teArtigosC, Pasta(false), teApiC));
            Assert.Equal(teResposta, oOperacao.RedeInnov_Resposta());
        }

        [Fact]
        public void Artigos_Pneus_Enviar()
        {
            OperacaoI oOperacao = new Operacao();
            string tePneu = "A;B;C;5;9.90;8.00;M1;P1;Pneu 205/55;205/55R16;91;V;Turismo;C;B;70;Verão;0;1;0;0;2.10;1";

            Assert.True(oOperacao.Artigos_Pneus_Enviar(teUtilizadorM, teChaveM, "completo", tePneu, Pasta(false), teApiC, true));

            Dictionary<string, object> loArtigo = Campos(Artigos(oOperacao.Artigos_Pneus_Resposta(), "upload"), "0");
            Assert.False(Campos(loArtigo, "prices").ContainsKey("2"));
            Assert.Equal("Pneu 205/55", Campos(loArtigo, "tire")["description"]);
            Assert.Equal("Verão", Campos(loArtigo, "tire")["season"]);
            Assert.Equal("1", Campos(loArtigo, "tire")["priority"]);
            Assert.Equal(17, Campos(loArtigo, "tire").Count);

            Assert.True(oOperacao.Artigos_Pneus_Enviar(teUtilizadorM, teChaveM, "actualizar", teArtigosC, Pasta(false), teApiC, false));

            loArtigo = Campos(Artigos(oOperacao.Artigos_Pneus_Resposta(), "update"), "1");
            Assert.Equal(new[] { "article_id", "brand_id", "internal_id", "quantity", "prices" }, loArtigo.Keys);
            Assert.Equal(new[] { "1" }, Campos(loArtigo, "prices").Keys);
            Assert.Equal(oOperacao.RedeInnov_Resposta(), oOperacao.Artigos_Pneus_Resposta());

            Assert.False(oOperacao.Artigos_Pneus_Enviar(teUtilizadorM, teChaveM + "x", "completo", tePneu, Pasta(false), teApiC, true));
        }

        [Fact]
        public void Audaflow_Enviar()
        {
            OperacaoI oOperacao = new Operacao();
            string teFicheiro = Path.GetTempFileName();
            File.WriteAllText(teFicheiro, "<Documento>Peritagem nº 1</Documento>");
            byte[] byFicheiro = File.ReadAllBytes(teFicheiro);

            Assert.True(oOperacao.Audaflow_Enviar(teFicheiro));

            string teResumo = BitConverter.ToString(SHA1.Create().ComputeHash(byFicheiro)).Replace("-", "");
            Assert.Equal("Documento recebido: " + byFicheiro.Length + " bytes, SHA-1 " + teResumo, oOperacao.Audaflow_Resposta());
        }
    }
}
