/*
 * Exposes to COM clients one object that signs and verifies messages and encrypts web-service
 * header data through an OpenSSL wrapper, and that posts payloads to several HTTP endpoints. It
 * sends SOAP XML authenticated with a client certificate from a pfx file, form-encoded stock
 * article lists with network credentials, and a raw file body. Each send method keeps the reply
 * text in a private field, which a matching parameterless method returns afterwards, so callers
 * invoke the send method first and then read the reply. The two stock-article senders share one
 * reply field. Most senders also save the request or reply as files under a folder the caller
 * passes in. A static Util class formats console messages into fixed columns, renders bytes as
 * lowercase hex, compares byte arrays and builds space strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using System.Web;
using System.Runtime.InteropServices;
using System.Linq;

namespace Assinaturas
{
	/// <summary>
	/// ClassInterfaceType.None exposes no generated class interface, so COM callers reach these
	/// members only through OperacaoI and its DispIds, and late-bound clients create the object by
	/// the ProgId; changing the Guid breaks the registration existing clients use.
	/// </summary>
	[Guid("db5409a1-14ec-473c-bbc6-abbd18a90647")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("Operacao")]
	public class Operacao : OperacaoI
	{
		//Encriptação Dados Cabeçalho WS
		private string teChave_Encriptada_Base64M;
	    /// <summary>
	    /// This field, the one above and the next hold the outputs of the last successful
	    /// Encriptar_Dados_Cabecalho_WS; they stay null until then, and a failed call leaves the
	    /// previous values in place.
	    /// </summary>
	    private string teData_Encriptada_Base64M;
	    private string teChave_Simetrica_Encriptada_Base64M;
	    /// <summary>
	    /// Reply body, or error body plus status name, of the last Enviar call that got an HTTP
	    /// answer; read through Resposta.
	    /// </summary>
	    private string teRespostaM;
	    /// <summary>
	    /// Shared by RedeInnov_Enviar and Artigos_Pneus_Enviar, so RedeInnov_Resposta and
	    /// Artigos_Pneus_Resposta both return the reply of whichever of the two last succeeded.
	    /// </summary>
	    private string teRedeInnov_RespostaM;
	    private string teAudaflow_RespostaM;
        private string teACP_Artigos_RespostaM;
        /// <summary>
        /// Unlike teRespostaM, this field is also set on the failure paths of ATCUDRegistar, so
        /// after a call it normally describes that call.
        /// </summary>
        private string teATCUDRegistarRespostaM;

        /// <summary>
        /// Creates a fresh OpenSSL wrapper per call with the ActivexC nature, hands it the message
        /// and reads back the signature it produced; nothing is kept on this object between calls.
        /// </summary>
        public string Assinar(String teMensagemP)
        {
            Encriptacao.OpenSSL loOpenSSL = new Encriptacao.OpenSSL();

            loOpenSSL.Natureza = Chaves.NaturezaE.ActivexC;
            loOpenSSL.Mensagem = teMensagemP;
            loOpenSSL.Assinar();
            String teAssinatura = loOpenSSL.Assinatura;

            loOpenSSL = null;

            return teAssinatura;
        }

        /// <summary>
        /// Mirrors Assinar with the same Natureza value, passing both the message and the
        /// signature, and returns the wrapper's result unchanged.
        /// </summary>
        public bool Verificar(String teMensagemP, String teAssinaturaP)
        {
            Encriptacao.OpenSSL loOpenSSL = new Encriptacao.OpenSSL();

            loOpenSSL.Natureza = Chaves.NaturezaE.ActivexC;
            loOpenSSL.Mensagem = teMensagemP;
            loOpenSSL.Assinatura = teAssinaturaP;
            bool loRetorno = loOpenSSL.Verificar();

            loOpenSSL = null;

            return loRetorno;
        }

        /// <summary>
        /// Delegates to the wrapper with the public key path and the key, and only on success
        /// copies its three Base64 outputs into fields, read later through the three getters below;
        /// on false the fields keep their earlier values.
        /// </summary>
        public bool Encriptar_Dados_Cabecalho_WS(String teCaminho_Chave_PublicaP, string teChaveP)
        {
            Encriptacao.OpenSSL loOpenSSL = new Encriptacao.OpenSSL();

            if (loOpenSSL.Encriptar_Dados_Cabecalho_WS(teCaminho_Chave_PublicaP, teChaveP) == false)
            {
                return false;
            }
            
            teChave_Encriptada_Base64M = loOpenSSL.Chave_Encriptada_Base64;
            teData_Encriptada_Base64M = loOpenSSL.Data_Encriptada_Base64;
            teChave_Simetrica_Encriptada_Base64M = loOpenSSL.Chave_Simetrica_Encriptada_Base64;
            
            loOpenSSL = null;

            return true;
        }

        public string Chave_Encriptada_Base64()
		{
		    return teChave_Encriptada_Base64M;
        }
		
		public string Data_Encriptada_Base64()
		{
		    return teData_Encriptada_Base64M;
        }
		
		public string Chave_Simetrica_Encriptada_Base64()
		{
		    return teChave_Simetrica_Encriptada_Base64M;
        }
        
        /// <summary>
        /// Posts the SOAP message to a fixed endpoint, authenticating with the client certificate
        /// from Financas\TestesWebServices.pfx under teCaminho_GestocP. Returns true only when the
        /// server answers with a success status, since GetResponse throws WebException for error
        /// statuses; the reply or error text is then available through Resposta.
        /// </summary>
        public bool Enviar(String teCaminho_GestocP, String teMensagemP)
        {
            try
            {
                // Carregar Certificado
                X509Certificate2 loCertificado;
                
                HttpWebRequest loRequest;
                UTF8Encoding loEncoding = new System.Text.UTF8Encoding();
                byte[] loDados;
                Stream loPedido;

                // Used only to decode the success reply; the error branch below reads with
                // StreamReader's default encoding.
                System.Text.Encoding loEncode = System.Text.Encoding.GetEncoding("utf-8");

                // The request is saved before sending, so it is on disk even when the send fails.
                // If the Financas subfolder is missing, WriteAllText throws and, as only
                // WebException is caught, the exception reaches the COM caller.
                File.WriteAllText(teCaminho_GestocP + "\\Financas\\Web_Service_Mensagem.xml", teMensagemP);

                // ContentLength below must be this byte count, not the character count: for
                // example "ção" is 3 characters but 5 UTF-8 bytes, since ç and ã take two bytes
                // each.
                loDados = loEncoding.GetBytes(teMensagemP);

                // The pfx is read again on every call; a missing file or wrong password throws
                // CryptographicException, which this method does not catch.
                loCertificado = new X509Certificate2(teCaminho_GestocP + "\\Financas\\TestesWebServices.pfx", "<TEST_CERTIFICATE_PASSWORD>", X509KeyStorageFlags.DefaultKeySet);

                loRequest = (HttpWebRequest)WebRequest.Create("https://servicos.portaldasfinancas.gov.pt:701/sgdtws/documentosTransporte");

                // Adição do certificado ao Pedido
                loRequest.ClientCertificates.Add(loCertificado);

                // Headers da mensagem SOAP
                loRequest.Headers.Add("SOAPAction", "https://servicos.portaldasfinancas.gov.pt/sgdtws/documentosTransporte/");
                loRequest.Method = "POST";
                loRequest.ContentType = "text/xml; charset=utf-8";
                loRequest.Accept = "text/xml";
                // With KeepAlive off the connection is closed after this exchange, so each call
                // opens a new connection and TLS session with the certificate.
                loRequest.KeepAlive = false;
                
                // Data de envio
                loRequest.ContentLength = loDados.Length;
                
                // Opening the request stream starts the connection; ContentLength must already be
                // set, and writing a different number of bytes than declared makes the request
                // fail.
                loPedido = loRequest.GetRequestStream();
                loPedido.Write(loDados, 0, loDados.Length);
                // Closing the stream completes the body; GetResponse below then waits for the
                // server's answer.
                loPedido.Close();

                // Pedido

                using (System.Net.HttpWebResponse loHTTPWR_Response = (HttpWebResponse)loRequest.GetResponse())
                {
                    StreamReader loLeituraRetorno = new StreamReader(loHTTPWR_Response.GetResponseStream(), loEncode);
                    String teRetorno = loLeituraRetorno.ReadToEnd();
                    loHTTPWR_Response.Close();
                    File.WriteAllText(teCaminho_GestocP + "\\Financas\\Web_Service_Resultado.xml", teRetorno);

                    // Replaces the previous reply only after the file has been written.
                    teRespostaM = teRetorno;
                }

                // Fim da Execução
                return true;
            }
            catch (WebException loErroWeb)
            {
                // No response means the failure happened before any HTTP answer, such as name
                // resolution, connection, TLS or timeout: the text is shown in a dialog and
                // teRespostaM keeps whatever an earlier call stored.
                if (loErroWeb.Response == null)
                {
                    MessageBox.Show(loErroWeb.Message);
                }
                else
                {
                    using (WebResponse loResponse = loErroWeb.Response)
                    {
                        // An error answer to an http or https request is an HttpWebResponse, which
                        // this cast relies on to read StatusCode.
                        HttpWebResponse loHTTPWR_Response = (HttpWebResponse)loResponse;
                        using (Stream loData = loResponse.GetResponseStream())
                        {
                            String teTexto = new StreamReader(loData).ReadToEnd();
                            // StatusCode.ToString() gives the enum name, so a 500 answer appends
                            // "Nº do Erro: InternalServerError" after the fault body.
                            teTexto += "\nNº do Erro: " + loHTTPWR_Response.StatusCode.ToString();
                            File.WriteAllText(teCaminho_GestocP + "\\Financas\\Web_Service_Resultado_Erro.xml", teTexto);
                            teRespostaM = teTexto;
                        }
                    }
                }
                // False both for transport failures and HTTP error statuses; only the stored text
                // tells them apart.
                return false;
            }
        }

        public string Resposta()
        {
            return teRespostaM;
        }
        
        /// <summary>
        /// Same SOAP post as Enviar, but to the caller's URL, with the certificate from
        /// Financas\000000000.pfx, its own file names and teATCUDRegistarRespostaM for the reply.
        /// It also catches every other exception, so failures such as a missing certificate return
        /// false instead of throwing.
        /// </summary>
        public bool ATCUDRegistar(String teURLP, String teCaminho_GestocP, String teMensagemP)
        {
            try
            {
                X509Certificate2 loCertificado;

                HttpWebRequest loRequest;
                UTF8Encoding loEncoding = new System.Text.UTF8Encoding();
                byte[] loDados;
                Stream loPedido;

                System.Text.Encoding loEncode = System.Text.Encoding.GetEncoding("utf-8");

                File.WriteAllText(teCaminho_GestocP + "\\Financas\\ATCUDRegistar_Mensagem.xml", teMensagemP);

                loDados = loEncoding.GetBytes(teMensagemP);

                loCertificado = new X509Certificate2(teCaminho_GestocP + "\\Financas\\000000000.pfx", "<CERTIFICATE_PASSWORD>", X509KeyStorageFlags.DefaultKeySet);

                loRequest = (HttpWebRequest)WebRequest.Create(teURLP);

                // Adição do certificado ao Pedido
                loRequest.ClientCertificates.Add(loCertificado);

                // Headers da mensagem SOAP
                loRequest.Headers.Add("SOAPAction", "https://servicos.portaldasfinancas.gov.pt/sgdtws/documentosTransporte/");
                loRequest.Method = "POST";
                loRequest.ContentType = "text/xml; charset=utf-8";
                loRequest.Accept = "text/xml";
                loRequest.KeepAlive = false;

                // Data de envio
                loRequest.ContentLength = loDados.Length;

                loPedido = loRequest.GetRequestStream();
                loPedido.Write(loDados, 0, loDados.Length);
                loPedido.Close();

                // Pedido

                using (System.Net.HttpWebResponse loHTTPWR_Response = (HttpWebResponse)loRequest.GetResponse())
                {
                    StreamReader loLeituraRetorno = new StreamReader(loHTTPWR_Response.GetResponseStream(), loEncode);
                    String teRetorno = loLeituraRetorno.ReadToEnd();
                    loHTTPWR_Response.Close();
                    File.WriteAllText(teCaminho_GestocP + "\\Financas\\ATCUDRegistar_Resultado.xml", teRetorno);

                    teATCUDRegistarRespostaM = teRetorno;
                }

                // Fim da Execução
                return true;
            }
            catch (WebException loErroWeb)
            {
                if (loErroWeb.Response == null)
                {
                    MessageBox.Show(loErroWeb.Message);
                    // Unlike Enviar, a transport failure also replaces the stored reply, prefixed
                    // with "Resposta vazia! ", so ATCUDRegistarResposta describes this call.
                    teATCUDRegistarRespostaM = "Resposta vazia! " + loErroWeb.Message;
                    
                }
                else
                {
                    using (WebResponse loResponse = loErroWeb.Response)
                    {
                        HttpWebResponse loHTTPWR_Response = (HttpWebResponse)loResponse;
                        using (Stream loData = loResponse.GetResponseStream())
                        {
                            String teTexto = new StreamReader(loData).ReadToEnd();
                            teTexto += "\nNº do Erro: " + loHTTPWR_Response.StatusCode.ToString();
                            // Stored before the file write, so the reply text is kept even if
                            // saving it throws; that exception then leaves the method, because a
                            // sibling catch clause does not handle exceptions thrown inside this
                            // catch.
                            teATCUDRegistarRespostaM = teTexto;
                            File.WriteAllText(teCaminho_GestocP + "\\Financas\\ATCUDRegistar_Resultado_Erro.xml", teTexto);
                        }

                    }

                }
                
                return false;
            }
            catch (Exception loErroGeral)
            {
                // Covers errors outside the HTTP exchange, such as the request file write or the
                // certificate load. The file is written first; if the Financas folder itself is
                // missing, this write throws again, the field is not set and the exception leaves
                // the method.
                File.WriteAllText(teCaminho_GestocP + "\\Financas\\ATCUDRegistar_Resultado_Erro1.xml", loErroGeral.Message);
                teATCUDRegistarRespostaM = loErroGeral.Message;
                return false;
            }
        }
        
        public string ATCUDRegistarResposta()
        {
            return teATCUDRegistarRespostaM;
        }

        /// <summary>
        /// Sends stock articles as a form-encoded POST with network credentials to teApiP plus
        /// "stockupload/" when teMetodoP is "COMPLETO" in any letter case, or "stockupdate/"
        /// otherwise. teApiP is joined with no separator added, so it must end with a slash. Errors
        /// while building or writing the body throw to the caller, while errors getting the reply
        /// return false.
        /// </summary>
        public bool RedeInnov_Enviar(String teUtilizadorP, String teChaveP, String teMetodoP, String teDadosP, String teCaminho_GestocP, String teApiP)
        {

            string teURL = "";
            StringBuilder loStringBuilder = new StringBuilder();
            String tePvp = "";

            teURL = teApiP;

            if (teMetodoP.ToUpper() == "COMPLETO")
            {
                teURL += "stockupload/";
            }
            else
            {
                teURL += "stockupdate/";
            }

            HttpWebRequest loRequest = WebRequest.Create(new Uri(teURL)) as HttpWebRequest;
            loRequest.Method = "POST";
            loRequest.ContentType = "application/x-www-form-urlencoded";
            loRequest.Credentials = new NetworkCredential(teUtilizadorP, teChaveP);

            // 1,000,000 ms is about 16.7 minutes. MaxIdleTime is set on the ServicePoint shared by
            // all requests to this host, so it also applies to other requests made to it from this
            // process.
            loRequest.Timeout = 1000000; //in milliseconds
            loRequest.ReadWriteTimeout = 1000000; //in milliseconds
            loRequest.ServicePoint.MaxIdleTime = 1000000; //in milliseconds

            // Articles are separated by '|' and fields by ';', in the order article_id, brand_id,
            // internal_id, quantity, price 1, price 2, and any later fields are ignored. For
            // example "A1;B2;I3;5;9.90;8.50" yields prices[1]=9.90, prices[2]=8.50 and
            // prices[3]=9.90.
            string[] laArtigos = teDadosP.Split('|');
            
            //Process The Data
            for (int inArtigo = 0; inArtigo < laArtigos.Count(); inArtigo++)
            {
                if (inArtigo > 0)
                {
                    loStringBuilder.Append("&");
                }

                // An article with fewer than six fields, which includes an empty teDadosP, throws
                // IndexOutOfRangeException in the appends below, before the try, so it reaches the
                // caller.
                string[] laInfo = laArtigos[inArtigo].Split(';');
                int inCampo = 0;
                
                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][article_id] =");
                // Only the values are URL-encoded; the bracketed keys are appended literally.
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                inCampo++;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][brand_id] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                inCampo++;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][internal_id] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                inCampo++;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][quantity] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                inCampo++;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][prices][1] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                // Price 1 is kept here because it is sent again as prices[3].
                tePvp = laInfo[inCampo];
                inCampo++;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][prices][2] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                inCampo++;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][prices][3] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(tePvp));
                loStringBuilder.Append("&");
            }

            // UrlEncode output and the keys are ASCII, so this byte count equals the string
            // length.
            byte[] data = Encoding.UTF8.GetBytes(loStringBuilder.ToString());
            loRequest.ContentLength = data.Length;
            // Connection failures while opening the request stream throw to the caller rather than
            // returning false, since this is outside the try.
            using (var stream = loRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            try
            {
                string teResultadoString = null;

                // Any failure from here on, including an HTTP error status, returns false with no
                // file written and the shared reply field left unchanged.
                using (var loResultado = loRequest.GetResponse() as HttpWebResponse)
                {
                  var loReader = new StreamReader(loResultado.GetResponseStream());
                  teResultadoString = loReader.ReadToEnd();

                    // teCaminho_GestocP is joined with no separator, so it needs a trailing
                    // backslash. The name holds day, month, four-digit year, then 24-hour time to
                    // the second, so two replies within the same second overwrite one file.
                    System.IO.File.WriteAllText(teCaminho_GestocP + "Resultado_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".json", teResultadoString);

                    teRedeInnov_RespostaM = teResultadoString;
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Fim da Execução
            return true;
        }

        public string RedeInnov_Resposta()
        {
            return teRedeInnov_RespostaM;
        }

        /// <summary>
        /// Same request as RedeInnov_Enviar, but each article sends only its first five fields,
        /// plus seventeen tyre fields when loPneusP is true; prices[2] and prices[3] are not sent.
        /// The reply goes to the field shared with RedeInnov_Enviar and to a file whose prefix
        /// depends on loPneusP.
        /// </summary>
        public bool Artigos_Pneus_Enviar(String teUtilizadorP, String teChaveP, String teMetodoP, String teDadosP, String teCaminho_GestocP, String teApiP, bool loPneusP)
        {

            string teURL = "";
            StringBuilder loStringBuilder = new StringBuilder();
            String tePvp = "";

            teURL = teApiP;

            if (teMetodoP.ToUpper() == "COMPLETO")
            {
                teURL += "stockupload/";
            }
            else
            {
                teURL += "stockupdate/";
            }

            HttpWebRequest loRequest = WebRequest.Create(new Uri(teURL)) as HttpWebRequest;
            loRequest.Method = "POST";
            loRequest.ContentType = "application/x-www-form-urlencoded";
            loRequest.Credentials = new NetworkCredential(teUtilizadorP, teChaveP);

            loRequest.Timeout = 1000000; //in milliseconds
            loRequest.ReadWriteTimeout = 1000000; //in milliseconds
            loRequest.ServicePoint.MaxIdleTime = 1000000; //in milliseconds

            string[] laArtigos = teDadosP.Split('|');

            //Process The Data
            for (int inArtigo = 0; inArtigo < laArtigos.Count(); inArtigo++)
            {
                if (inArtigo > 0)
                {
                    loStringBuilder.Append("&");
                }

                // Without loPneusP, fields after the fifth are ignored; with it, each article
                // needs 23 ';'-separated fields, and fewer throw IndexOutOfRangeException before
                // the try.
                string[] laInfo = laArtigos[inArtigo].Split(';');
                int inCampo = 0;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][article_id] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                inCampo++;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][brand_id] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                inCampo++;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][internal_id] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                inCampo++;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][quantity] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                inCampo++;

                loStringBuilder.Append("articles[" + inArtigo.ToString() + "][prices][1] =");
                loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                loStringBuilder.Append("&");
                tePvp = laInfo[inCampo];
                inCampo++;

                // The extra increment skips field index 5, so the tyre fields are read from
                // indexes 6 to 22: brandid is laInfo[6] and priority is laInfo[22].
                if (loPneusP)
                {
                    inCampo++;
                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][brandid] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][articleid] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][description] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][measure] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][ic] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][iv] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][segment] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][c] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][a] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][db] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][season] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][runflat] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][tubless] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][rimprotection] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][reforced] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][ecovalor] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                    inCampo++;

                    loStringBuilder.Append("articles[" + inArtigo.ToString() + "][tire][priority] =");
                    loStringBuilder.Append(HttpUtility.UrlEncode(laInfo[inCampo]));
                    loStringBuilder.Append("&");
                }
            }

            byte[] data = Encoding.UTF8.GetBytes(loStringBuilder.ToString());
            loRequest.ContentLength = data.Length;
            using (var stream = loRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            try
            {
                string teResultadoString = null;

                using (var loResultado = loRequest.GetResponse() as HttpWebResponse)
                {
                    var loReader = new StreamReader(loResultado.GetResponseStream());
                    teResultadoString = loReader.ReadToEnd();

                    // Tyre uploads are saved as Resultado_Pneus_ plus the timestamp, so their
                    // files keep apart from plain uploads.
                    if (loPneusP)
                    {
                        System.IO.File.WriteAllText(teCaminho_GestocP + "Resultado_Pneus_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".json", teResultadoString);
                    }
                    else
                    {
                        System.IO.File.WriteAllText(teCaminho_GestocP + "Resultado_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".json", teResultadoString);
                    }

                    teRedeInnov_RespostaM = teResultadoString;
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Fim da Execução
            return true;
        }

        public string Artigos_Pneus_Resposta()
        {
            return teRedeInnov_RespostaM;
        }

        /// <summary>
        /// Posts the text of a local file unchanged to a fixed endpoint and stores the reply for
        /// Audaflow_Resposta. No Content-Type is set and nothing is saved to disk. The method
        /// returns true whenever it returns.
        /// </summary>
        public bool Audaflow_Enviar(String teFicheiro_CaminhoP)
        {
            string teURL = "http://audaflow.audatex.pt/DocExchange/DocHandler.ashx";

            HttpWebRequest loRequest = WebRequest.Create(new Uri(teURL)) as HttpWebRequest;
            loRequest.Method = "POST";

            //Allow stream buffering
            loRequest.AllowWriteStreamBuffering = true;
            //Specify timeout on the header
            loRequest.Timeout = 3600000;

            // A missing file throws to the COM caller, as does any network error, since this
            // method has no try.
            StreamReader loLeitorFicheiro = new StreamReader(teFicheiro_CaminhoP, Encoding.UTF8);
            
            string teMensagem = loLeitorFicheiro.ReadToEnd();
            loLeitorFicheiro.Close();

            // StreamReader drops a leading UTF-8 byte order mark and GetBytes adds none, so a BOM
            // in the file is not sent.
            byte[] loData = Encoding.UTF8.GetBytes(teMensagem);

            // With write buffering on, the body is held in memory, so the request length is known
            // without setting ContentLength and the body can be resent if the server redirects or
            // asks for authentication.
            using (var stream = loRequest.GetRequestStream())
            {
                stream.Write(loData, 0, loData.Length);
            }

            string teResultadoString = null;

            // The Timeout of 3,600,000 ms set above, one hour, bounds this wait for the reply.
            using (var loResultado = loRequest.GetResponse() as HttpWebResponse)
            {
                var loReader = new StreamReader(loResultado.GetResponseStream());

                teResultadoString = loReader.ReadToEnd();

                teAudaflow_RespostaM = teResultadoString;
            }

            // Fim da Execução
            return true;
        }

        public string Audaflow_Resposta()
        {
            return teAudaflow_RespostaM;
        }

    }

    /// <summary>
    /// Static helpers for console output and byte handling; they keep no state.
    /// </summary>
    internal class Util
    {
        // Variáveis
        public enum LadoE
        {
            EsquerdoC,
            DireitoC
        }


        /// <summary>
        /// Prints a title and message to the console in two columns: a 21-character label column
        /// holding the identification, then the title. Each message line is indented 21 spaces and
        /// cut into 58-character pieces. A null argument prints as "Nulo...".
        /// </summary>
        public static void Apresentar(String teIdentificacaoP, String teTituloP, String teMensagemP)
        {
            // Variáveis
            int inI;
            String[] laTemp;
            String teMensagemApresentar = "";

            if (teIdentificacaoP == null)
            {
                teIdentificacaoP = "Nulo...";
            }

            if (teTituloP == null)
            {
                teTituloP = "Nulo...";
            }

            if (teMensagemP == null)
            {
                teMensagemP = "Nulo...";
            }

            // Ajustar Identificação
            if (teIdentificacaoP.Length > 19)
            {
                // Cut to 19 characters so that, with ": ", it fits the 21-character column; for
                // example "Servico" becomes "Servico: " (9 characters) and then gets 12 spaces of
                // padding.
                teIdentificacaoP = teIdentificacaoP.Substring(0, 19);
            }

            // A blank or empty identification gets no ": " and ends up as 21 spaces after padding.
            if (teIdentificacaoP.Trim().Length > 0)
            {
                teIdentificacaoP = teIdentificacaoP.Trim() + ": ";
            }

            if (teIdentificacaoP.Length < 21)
            {
                teIdentificacaoP += Espacos(21 - teIdentificacaoP.Length);
            }

            // Processar Mensagem para Apresentação
            if (teMensagemP.Length > 0)
            {
                // Dividir Mensagem enviada (utilizar \n para identificar a quebra de linha)
                laTemp = teMensagemP.Split('\n');

                for (inI = 0; inI < laTemp.Length; inI++)
                {
                    // A line of exactly 58 characters takes the else branch and is added whole.
                    if (laTemp[inI].Length > 58)
                    {
                        // Ciclo For para dividir as linhas
                        int inJ = 1;
                        // Runs once per full 58-character piece: a 130-character line gives 130/58
                        // = 2 pieces, characters 0–57 and 58–115, and leaves inJ at 3 for the
                        // remainder.
                        for (; !(inJ > laTemp[inI].Length / 58); inJ++)
                        {
                            // A newline is added only before a piece that follows earlier text, so
                            // the block has no leading line break.
                            if (teMensagemApresentar.Length > 0)
                            {
                                teMensagemApresentar += "\n";
                            }

                            teMensagemApresentar = teMensagemApresentar +
                                                   Espacos(21) +
                                                   laTemp[inI].Substring((inJ - 1) * 58, 58);
                        }

                        // For 130 characters the remainder 130 % 58 = 14 starts at (3-1)*58 = 116;
                        // a line of exactly 116 characters has remainder 0 and adds nothing here.
                        if (laTemp[inI].Length % 58 > 0)
                        {
                            if (teMensagemApresentar.Length > 0)
                            {
                                teMensagemApresentar += "\n";
                            }

                            teMensagemApresentar = teMensagemApresentar +
                                                   Espacos(21) +
                                                   laTemp[inI].Substring((inJ - 1) * 58, laTemp[inI].Length % 58);
                        }
                    } // Fim Se para Verificar de Mensagem > = 58
                    else
                    {
                        // Linha não tem mais de 58 caracteres
                        if (teMensagemApresentar.Length > 0)
                        {
                            teMensagemApresentar += "\n";
                        }

                        teMensagemApresentar = teMensagemApresentar + Espacos(21) + laTemp[inI];
                    } // Fim Se para Verificar de Mensagem > = 58
                } // Fim For


                // Apresentar Mensagem
                Console.WriteLine(teIdentificacaoP + teTituloP + "\n" + teMensagemApresentar + "\n");
            } // Fim Se para Identificar se existe mensagem para Apresentar
            else
            {
                // Apresentar apenas o Titulo
                Console.WriteLine(teIdentificacaoP + teTituloP + teMensagemApresentar + "\n");
            } // Fim Se para Identificar se existe mensagem para Apresentar
        } // Fim Metodo Apresentar

        /// <summary>
        /// Returns two lowercase hex digits per byte, high nibble first: 0xA7 gives 10 → 'a' and 7
        /// → '7', so "a7". An empty array gives an empty string and null gives null.
        /// </summary>
        public static String Converter_Em_String_Hexadecimal(byte[] byCaracteresP)
        {
            // Variáveis
            int inI;
            char[] cCharTable =
                {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};
            int b;

            if (byCaracteresP != null)
            {
                char[] c = new char[byCaracteresP.Length*2];
                for (inI = 0; inI < byCaracteresP.Length; inI++)
                {
                    b = byCaracteresP[inI];
                    c[inI*2] = cCharTable[b >> 4];
                    c[inI*2 + 1] = cCharTable[b & 0xF];
                } // Fim For

                // Retornar
                return new String(c);
            } // Fim Se
            else
            {
                return null;
            } // Fim Se
        } // Fim Converter_Em_String_Hexadecimal

        /// <summary>
        /// True only when both arrays are non-null, of equal length and equal byte by byte; two
        /// null arrays compare as false. The loop stops at the first differing byte, e.g. {1,2}
        /// against {1,3} returns false at index 1.
        /// </summary>
        public static bool Comparar_Arrays_Bytes(byte[] byPrimeiroP, byte[] bySegundoP)
        {
            // Variáveis
            int inI;

            // Verificar se os Arrays têm algum conteúdo
            if (byPrimeiroP == null)
                return false;

            if (bySegundoP == null)
                return false;

            // Comparar se têm o mesmo tamanho
            if (byPrimeiroP.Length != bySegundoP.Length)
            {
                return false;
            } // Fim Se

            // Comparar o seu conteúdo
            for (inI = 0; inI < byPrimeiroP.Length; inI++)
            {
                if (byPrimeiroP[inI] != bySegundoP[inI])
                {
                    return false;
                } // Fim Se
            } // Fim For

            // Retornar que os conteúdos são iguais
            return true;
        } // Fim Comparar_Arrays_Bytes

        /// <summary>
        /// Builds a string of inTamanhoP spaces; zero or a negative count gives an empty string.
        /// </summary>
        public static String Espacos(int inTamanhoP)
        {
            int inI;
            String teRetorno = "";

            for (inI = 0; inI < inTamanhoP; inI++)
            {
                teRetorno += " ";
            } // Fim For

            return teRetorno;
        } // Fim Espaços
    }
}
