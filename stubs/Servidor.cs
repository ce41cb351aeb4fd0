// Stand-in (substituto de testes): faz as vezes dos servidores que daqui não se alcançam, o serviço
// de documentos de transporte e de registo de séries da AT (SOAP sobre TLS, com certificado de
// cliente), a API de stock do fornecedor (autenticação HTTP Basic) e a troca de documentos da
// seguradora. Escuta numa porta de 127.0.0.1 como proxy HTTP (http_proxy): os pedidos http chegam
// em forma absoluta e os https abrem com CONNECT, que se atende com o certificado servidor.pfx.
// Responde a partir do que cada pedido traz.
// Uso: mono Servidor.exe <porta> <utilizador> <chave> <servidor.pfx> <palavra-passe do pfx>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;

namespace Assinaturas
{
    class Servidor
    {
        private static string teUtilizadorM;
        private static string teChaveM;
        private static X509Certificate2 oCertificadoM;


        static void Main(string[] laArgumentosP)
        {
            teUtilizadorM = laArgumentosP[1];
            teChaveM = laArgumentosP[2];
            oCertificadoM = new X509Certificate2(laArgumentosP[3], laArgumentosP[4]);

            TcpListener oEscuta = new TcpListener(IPAddress.Loopback, int.Parse(laArgumentosP[0]));
            oEscuta.Start();

            while (true)
            {
                TcpClient oCliente = oEscuta.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(delegate { Atender(oCliente); });
            }
        }


        static void Atender(TcpClient oClienteP)
        {
            try
            {
                Stream oCanal = oClienteP.GetStream();
                Dictionary<string, string> loCabecalhos;
                string[] laPedido = Ler_Cabecalhos(oCanal, out loCabecalhos);
                bool loTLS = laPedido[0] == "CONNECT";

                //Túnel https: o pedido vem dentro do TLS, e o cliente tem de apresentar certificado
                if (loTLS)
                {
                    Escrever(oCanal, "HTTP/1.1 200 Connection established\r\n\r\n");

                    SslStream oTLS = new SslStream(oCanal, false, Validar_Cliente);
                    oTLS.AuthenticateAsServer(oCertificadoM, true, SslProtocols.Tls12, false);
                    oCanal = oTLS;

                    laPedido = Ler_Cabecalhos(oCanal, out loCabecalhos);
                }

                if (loCabecalhos.ContainsKey("expect"))
                {
                    Escrever(oCanal, "HTTP/1.1 100 Continue\r\n\r\n");
                }

                string teComprimento;
                byte[] byCorpo = new byte[loCabecalhos.TryGetValue("content-length", out teComprimento) ? int.Parse(teComprimento) : 0];
                for (int inLidos = 0, inN = 1; inLidos < byCorpo.Length && inN > 0; inLidos += inN)
                {
                    inN = oCanal.Read(byCorpo, inLidos, byCorpo.Length - inLidos);
                }

                //O pedido pode vir em forma absoluta (proxy) ou só com o caminho
                string teCaminho = new Uri(new Uri("http://servidor"), laPedido[1]).AbsolutePath;
                string teAutorizacao;
                loCabecalhos.TryGetValue("authorization", out teAutorizacao);

                if (loTLS)
                {
                    Financas(oCanal, Encoding.UTF8.GetString(byCorpo));
                }
                else if (teCaminho.EndsWith("stockupload/") || teCaminho.EndsWith("stockupdate/"))
                {
                    Stock(oCanal, teCaminho, teAutorizacao, Encoding.UTF8.GetString(byCorpo));
                }
                else if (laPedido[0] == "POST" && teCaminho == "/DocExchange/DocHandler.ashx")
                {
                    Responder(oCanal, 200, "text/plain", "Documento recebido: " + byCorpo.Length + " bytes, SHA-1 " + Resumo(byCorpo, 20), "");
                }
                else
                {
                    Responder(oCanal, 404, "text/plain", "Não existe: " + laPedido[0] + " " + teCaminho, "");
                }

                oCanal.Flush();
            }
            catch (Exception oErro)
            {
                Console.WriteLine(oErro.Message);
            }
            finally
            {
                oClienteP.Close();
            }
        }


        //O TLS do Mono, do lado do servidor, não vê as CA de confiança do utilizador: a cadeia do
        //certificado do cliente volta a ser feita aqui
        static bool Validar_Cliente(object oRemetenteP, X509Certificate oCertificadoP, X509Chain oCadeiaP, SslPolicyErrors enErrosP)
        {
            X509Chain oCadeia = new X509Chain();
            oCadeia.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

            return oCertificadoP != null && oCadeia.Build(new X509Certificate2(oCertificadoP));
        }


        //AT: documento de transporte (tem DocumentNumber) ou registo de série (registarSerie)
        static void Financas(Stream oCanalP, string teCorpoP)
        {
            string teResposta;

            try
            {
                XmlDocument oXML = new XmlDocument();
                oXML.LoadXml(teCorpoP);

                XmlNode oPedido = oXML.SelectSingleNode("/*[local-name()='Envelope']/*[local-name()='Body']/*");
                if (oPedido == null)
                {
                    throw new Exception("Não é um envelope SOAP com um pedido no Body.");
                }

                if (oPedido.SelectSingleNode(".//*[local-name()='DocumentNumber']") != null)
                {
                    string teNumero = Campo(oPedido, "DocumentNumber");

                    teResposta = "<envioDocumentoTransporteResponseElem><ResponseStatus><ReturnCode>0</ReturnCode><ReturnMessage>Documento registado com sucesso.</ReturnMessage></ResponseStatus>" +
                                 "<DocumentNumber>" + SecurityElement.Escape(teNumero) + "</DocumentNumber>" +
                                 "<ATDocCodeID>" + Resumo(Encoding.UTF8.GetBytes(teNumero), 5) + "</ATDocCodeID></envioDocumentoTransporteResponseElem>";
                }
                else if (oPedido.LocalName == "registarSerie")
                {
                    string teSerie = Campo(oPedido, "serie");
                    string teTipoDoc = Campo(oPedido, "tipoDoc");

                    teResposta = "<registarSerieResponse><serie>" + SecurityElement.Escape(teSerie) + "</serie><tipoDoc>" + SecurityElement.Escape(teTipoDoc) + "</tipoDoc>" +
                                 "<codValidacaoSerie>" + Resumo(Encoding.UTF8.GetBytes(teTipoDoc + " " + teSerie), 4) + "</codValidacaoSerie></registarSerieResponse>";
                }
                else
                {
                    throw new Exception("Pedido desconhecido: " + oPedido.LocalName);
                }
            }
            catch (Exception oErro)
            {
                Responder(oCanalP, 500, "text/xml; charset=utf-8", Envelope("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(oErro.Message) + "</faultstring></soap:Fault>"), "");
                return;
            }

            Responder(oCanalP, 200, "text/xml; charset=utf-8", Envelope(teResposta), "");
        }


        static string Campo(XmlNode oPedidoP, string teNomeP)
        {
            XmlNode oCampo = oPedidoP.SelectSingleNode(".//*[local-name()='" + teNomeP + "']");
            if (oCampo == null)
            {
                throw new Exception("Falta o campo " + teNomeP);
            }

            return oCampo.InnerText;
        }


        static string Envelope(string teConteudoP)
        {
            return "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + teConteudoP + "</soap:Body></soap:Envelope>";
        }


        //API de stock: articles[0][prices][1] =9.90&... passa a {"articles":{"0":{"prices":{"1":"9.90"}}}}
        static void Stock(Stream oCanalP, string teCaminhoP, string teAutorizacaoP, string teCorpoP)
        {
            if (teAutorizacaoP != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(teUtilizadorM + ":" + teChaveM)))
            {
                Responder(oCanalP, 401, "text/plain", "Utilizador ou chave errados.", "WWW-Authenticate: Basic realm=\"stock\"\r\n");
                return;
            }

            Dictionary<string, object> loRaiz = new Dictionary<string, object>();
            NameValueCollection loCampos = HttpUtility.ParseQueryString(teCorpoP);

            foreach (string teChave in loCampos.AllKeys)
            {
                if (teChave == null)
                {
                    continue;
                }

                string[] laNomes = teChave.Trim().Replace("]", "").Split('[');
                Dictionary<string, object> loNo = loRaiz;

                for (int inI = 0; inI < laNomes.Length - 1; inI++)
                {
                    if (!loNo.ContainsKey(laNomes[inI]))
                    {
                        loNo[laNomes[inI]] = new Dictionary<string, object>();
                    }
                    loNo = (Dictionary<string, object>)loNo[laNomes[inI]];
                }

                loNo[laNomes[laNomes.Length - 1]] = loCampos[teChave];
            }

            loRaiz["method"] = teCaminhoP.EndsWith("stockupload/") ? "upload" : "update";

            Responder(oCanalP, 200, "application/json", new JavaScriptSerializer().Serialize(loRaiz), "");
        }


        static string Resumo(byte[] byDadosP, int inBytesP)
        {
            byte[] byResumo = SHA1.Create().ComputeHash(byDadosP);

            return BitConverter.ToString(byResumo, 0, inBytesP).Replace("-", "");
        }


        static string[] Ler_Cabecalhos(Stream oCanalP, out Dictionary<string, string> loCabecalhosP)
        {
            StringBuilder loTexto = new StringBuilder();

            while (!loTexto.ToString().EndsWith("\r\n\r\n"))
            {
                int inByte = oCanalP.ReadByte();
                if (inByte < 0)
                {
                    throw new IOException("Ligação fechada a meio do pedido.");
                }
                loTexto.Append((char)inByte);
            }

            string[] laLinhas = loTexto.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            loCabecalhosP = new Dictionary<string, string>();
            for (int inI = 1; inI < laLinhas.Length; inI++)
            {
                int inDoisPontos = laLinhas[inI].IndexOf(':');
                loCabecalhosP[laLinhas[inI].Substring(0, inDoisPontos).Trim().ToLower()] = laLinhas[inI].Substring(inDoisPontos + 1).Trim();
            }

            return laLinhas[0].Split(' ');
        }


        static void Responder(Stream oCanalP, int inEstadoP, string teTipoP, string teCorpoP, string teCabecalhosP)
        {
            byte[] byCorpo = Encoding.UTF8.GetBytes(teCorpoP);

            Escrever(oCanalP, "HTTP/1.1 " + inEstadoP + " " + (HttpStatusCode)inEstadoP + "\r\nContent-Type: " + teTipoP + "\r\nContent-Length: " + byCorpo.Length + "\r\n" + teCabecalhosP + "Connection: close\r\n\r\n");
            oCanalP.Write(byCorpo, 0, byCorpo.Length);
        }


        static void Escrever(Stream oCanalP, string teTextoP)
        {
            byte[] byTexto = Encoding.ASCII.GetBytes(teTextoP);
            oCanalP.Write(byTexto, 0, byTexto.Length);
        }
    }
}
