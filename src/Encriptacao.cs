/*
 * Signs and verifies messages with RSA over SHA-1, and encrypts data with RSA and a random
 * symmetric key. The OpenSSL class calls native OpenSSL functions through Externas: it hashes the
 * message, gets PEM key text from Chaves.Pem, loads it into a memory BIO, parses that into a
 * native RSA handle, signs or verifies, then frees the handles. Its header method encrypts a
 * caller key and a UTC timestamp with a fresh symmetric key, then wraps that key with the RSA key
 * of an X.509 certificate. The Net class does the same signing and verification with managed RSA
 * objects from Chaves.Pem, plus block-wise RSA encryption and decryption of the message.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;


namespace Assinaturas
{
    /// <summary>
    /// Groups two implementations: OpenSSL, which calls native code, and Net, which uses managed
    /// RSA objects from Chaves.Pem. Both keep message, hash and signature as byte arrays in
    /// instance state, so one instance carries that state from one call to the next.
    /// </summary>
    class Encriptacao
    {
        internal class OpenSSL
        {
            /// <summary>
            /// Tells Criar_BIO_Chave and Converter_BIO_Chave_RSA which key buffer to load and which
            /// PEM reader to call.
            /// </summary>
            enum ChaveE { PrivadaE, PublicaE };

            /// <summary>
            /// UTF-8 bytes of the message. Gerar_HASH needs this set through Mensagem before
            /// Assinar or Verificar runs.
            /// </summary>
            private byte[] byMensagemM = null;
            /// <summary>
            /// Raw signature bytes. Processar_Digest fills them, and the Assinatura setter or
            /// Ler_Assinatura sets them before Verificar.
            /// </summary>
            private byte[] byAssinaturaM = null;

            /// <summary>
            /// SHA-1 digest of byMensagemM, 20 bytes. Gerar_HASH recomputes it before every sign or
            /// verify.
            /// </summary>
            private byte[] byMensagem_HashM = null;

            /// <summary>
            /// UTF-8 bytes of the PEM key text, filled by Obter_Chave_Privada or
            /// Obter_Chave_Publica just before a BIO is built over them.
            /// </summary>
            private byte[] byChave_PrivadaM = null;
            private byte[] byChave_PublicaM = null;

            /// <summary>
            /// Native OpenSSL handles shared between Criar_BIO_Chave, Converter_BIO_Chave_RSA, the
            /// digest methods and Libertar. They are valid only within a single Assinar or
            /// Verificar call.
            /// </summary>
            private IntPtr ptrBIOM;
            private IntPtr ptrRSAM;

            /// <summary>
            /// Base64 outputs of Encriptar_Dados_Cabecalho_WS, read back through the matching
            /// public properties.
            /// </summary>
            private string teChave_Encriptada_Base64M;
            private string teData_Encriptada_Base64M;
            private string teChave_Simetrica_Encriptada_Base64M;


            /// <summary>
            /// Passed to Chaves.Pem to choose which key is returned. It defaults to ActivexC unless
            /// Natureza is set first.
            /// </summary>
            private Chaves.NaturezaE enNaturezaM = Chaves.NaturezaE.ActivexC;


            public string Mensagem
            {
                set
                {
                    this.byMensagemM = System.Text.Encoding.UTF8.GetBytes(value);
                }
            }

            /// <summary>
            /// Base64 view of the signature bytes. The getter throws if no signature has been
            /// produced or set yet, because Convert.ToBase64String rejects null.
            /// </summary>
            public string Assinatura
            {
                get
                {
                    return Convert.ToBase64String(byAssinaturaM);
                }

                set
                {
                    byAssinaturaM = Convert.FromBase64String(value);
                }
            }

            public Chaves.NaturezaE Natureza
            {
                set
                {
                    this.enNaturezaM = value;
                }
            }


            public string Chave_Encriptada_Base64
            {
                get
                {
                    return teChave_Encriptada_Base64M;
                }

                set
                {
                    teChave_Encriptada_Base64M = value;
                }
            }


            public string Data_Encriptada_Base64
            {
                get
                {
                    return teData_Encriptada_Base64M;
                }

                set
                {
                    teData_Encriptada_Base64M = value;
                }
            }


            public string Chave_Simetrica_Encriptada_Base64
            {
                get
                {
                    return teChave_Simetrica_Encriptada_Base64M;
                }
               
                set
                {
                    teChave_Simetrica_Encriptada_Base64M = value;
                }
            }


            /// <summary>
            /// Signs in a fixed order: hash, key text, BIO, RSA handle, sign, free. It returns
            /// false if either native step fails. When the RSA conversion fails, it frees the BIO
            /// first.
            /// </summary>
            public bool Assinar()
            {
                Util.Apresentar("ASSINAR", "-----------------------------------------------------------", "");

                Gerar_HASH();
                
                Obter_Chave_Privada();
                
                if (!Criar_BIO_Chave(ChaveE.PrivadaE))
                    return false;

                if (!Converter_BIO_Chave_RSA(ChaveE.PrivadaE))
                {
                    Libertar();
                    return false;
                }

                Processar_Digest();

                Libertar();

                Util.Apresentar("ASSINAR", "-----------------------------------------------------------", "");

                return true;
            }


            /// <summary>
            /// Reads a whole file as the raw signature bytes, replacing any previous signature. A
            /// short read returns false, but the partly filled array stays in place.
            /// </summary>
            public bool Ler_Assinatura(string teFicheiroP)
            {
                FileStream oFicheiro = System.IO.File.OpenRead(teFicheiroP);

                byAssinaturaM = null;
                byAssinaturaM = new byte[oFicheiro.Length];
                int inResultado = oFicheiro.Read(byAssinaturaM, 0, (int)oFicheiro.Length);//Lê todo o ficheiro

                oFicheiro.Close();

                if (inResultado != byAssinaturaM.Length)
                {
                    Util.Apresentar("Ler_Assinatura", "ERRO", "Não foi possivel ler todo o conteudo do ficheiro com a assinatura!");
                    return false;
                }

                // Shows the signature bytes decoded as UTF-8 text. Binary signature data shows up
                // as replacement characters.
                Util.Apresentar("Ler_Assinatura", "Assinatura (ASCII)", System.Text.Encoding.UTF8.GetString(byAssinaturaM));

                return true;
            }


            /// <summary>
            /// Verifies the stored signature against the current message, using the public key from
            /// Chaves.Pem. It writes the key, message and signature to files in the current
            /// directory along the way. It follows the same BIO, then RSA, then free sequence as
            /// Assinar.
            /// </summary>
            public bool Verificar()
            {
                Util.Apresentar("VERIFICAR", "-----------------------------------------------------------", "");

                if (byAssinaturaM == null)
                {
                    Util.Apresentar("Verificar", "ERRO", "Não existe assinatura definida");
                    return false;
                }

                Obter_Chave_Publica();
                Gravar("Chave_Publica", byChave_PublicaM);

                if (!Criar_BIO_Chave(ChaveE.PublicaE))
                    return false;

                if (!Converter_BIO_Chave_RSA(ChaveE.PublicaE))
                {
                    Libertar();
                    return false;
                }

                bool blResultado = Verificar_Digest();

                Libertar();

                if (blResultado)
                {
                    Util.Apresentar("Verificar", "Verificou", "");
                }
                else
                {
                    Util.Apresentar("Verificar", "Não verificou", "");
                }

                Util.Apresentar("VERIFICAR", "-----------------------------------------------------------", "");

                return blResultado;
            }


            /// <summary>
            /// Builds encrypted header values for a web service. It generates a random 16-byte
            /// symmetric key, encrypts teChaveP and the current UTC time with it, and RSA-encrypts
            /// the symmetric key with the public key of the certificate file. The three results are
            /// stored as Base64 in the instance fields. It returns false only when the certificate
            /// file is missing.
            /// </summary>
            public bool Encriptar_Dados_Cabecalho_WS(string teCaminho_Chave_PublicaP, string teChaveP)
            {
                DateTime AgoraWS_dt = DateTime.Now;
                AgoraWS_dt = AgoraWS_dt.ToUniversalTime();

                // The timestamp is in UTC with two fractional-second digits and a literal Z
                // suffix, for example "...T14:05:09.37Z".
                string AgoraWS = AgoraWS_dt.ToString("yyyy-MM-ddTHH:mm:ss.ff") + "Z";

                X509Certificate2 oCertificado_PublicaM;

                // 16 bytes gives a 128-bit key, which RandomNumberGenerator fills below.
                byte[] byChave_Simetrica = new byte[16];

                // Uses the platform's default symmetric algorithm. It accepts the 16-byte key and
                // 16-byte IV set below.
                SymmetricAlgorithm SA = SymmetricAlgorithm.Create();

                MemoryStream MS_Chave = new MemoryStream();
                MemoryStream MS_Data = new MemoryStream();


                RSACryptoServiceProvider oRSA_Assinatura = new RSACryptoServiceProvider();


                //Gerar chave simetrica

                string teCaminho_Chave_Publica = Path.GetFullPath(teCaminho_Chave_PublicaP);
                // The Debug.Txt and Dados.Txt paths are built by replacing the file name within
                // the certificate's full path, so both sit in the same folder as the certificate.
                string teNome_Ficheiro = Path.GetFileName(teCaminho_Chave_PublicaP);
                string teCaminho_Debug = teCaminho_Chave_Publica.Replace(teNome_Ficheiro, "Debug.Txt");
                string teCaminho_Dados = teCaminho_Chave_Publica.Replace(teNome_Ficheiro, "Dados.Txt");


                //Se o ficheiro da chave publica não existe...
                if (!System.IO.File.Exists(teCaminho_Chave_Publica))
                {
                    MessageBox.Show("Não existe o ficheiro da chave publica: " + teCaminho_Chave_Publica);
                    return false;
                }


                //Obter a chave publica
                oCertificado_PublicaM = new X509Certificate2(teCaminho_Chave_Publica);
                // Exports only the public parameters (false) as XML so they can be loaded into a
                // separate RSACryptoServiceProvider for encryption.
                string teChave_Publica_XML = oCertificado_PublicaM.PublicKey.Key.ToXmlString(false);


                //--------------------------------//
                //symkey for encryption
                //--------------------------------//
                RandomNumberGenerator random = RandomNumberGenerator.Create();
                
                random.GetBytes(byChave_Simetrica);



                //DEBUG//
                if (System.IO.File.Exists(teCaminho_Debug))
                {
                    // Written only when a Debug.Txt file exists next to the certificate. It
                    // records the timestamp, the caller's key and the symmetric key bytes decoded
                    // with the system default encoding.
                    string teDados = "Data sistema:\t" + AgoraWS + System.Environment.NewLine +
                                     "Chave:\t" + teChaveP + System.Environment.NewLine +
                                     "Chave simetrica:\t" + System.Text.Encoding.Default.GetString(byChave_Simetrica);

                    System.IO.File.WriteAllText(teCaminho_Dados, teDados);
                }
                //DEBUG//


                //--------------------------------//
                // Simetrica -> AES 
                //--------------------------------//
                SA.Mode = CipherMode.ECB;
                // In ECB mode the IV is not used. The all-zero array only satisfies the required
                // 16-byte length.
                SA.Key = byChave_Simetrica;
                SA.IV = new byte[16];

                //--------------------------------//
                // Chave
                //--------------------------------//
                CryptoStream cs;

                // Each value gets its own CryptoStream over its own MemoryStream, using the same
                // key. Disposing the StreamWriter closes the CryptoStream, which writes the final
                // padded block. That is why ToArray is read only after the using blocks.
                cs = new CryptoStream(MS_Chave, SA.CreateEncryptor(SA.Key, SA.IV), CryptoStreamMode.Write);

                using (StreamWriter sw = new StreamWriter(cs))
                {
                    // StreamWriter encodes the text as UTF-8 before encryption.
                    sw.Write(teChaveP);
                }

                //--------------------------------//
                // Data
                //--------------------------------//
                cs = new CryptoStream(MS_Data, SA.CreateEncryptor(SA.Key, SA.IV), CryptoStreamMode.Write);

                using (StreamWriter sw = new StreamWriter(cs))
                {
                    sw.Write(AgoraWS);
                }


                teChave_Encriptada_Base64M = Convert.ToBase64String(MS_Chave.ToArray());
                teData_Encriptada_Base64M = Convert.ToBase64String(MS_Data.ToArray());

                //--------------------------------//
                // Chave Simétrica -> RSA
                //--------------------------------//
                oRSA_Assinatura.FromXmlString(teChave_Publica_XML);
                // false selects PKCS#1 v1.5 padding rather than OAEP. With a 1024-bit certificate
                // key the result is 128 bytes.
                byte[] byEncriptado_Chave_Simetrica = oRSA_Assinatura.Encrypt(byChave_Simetrica, false);

                teChave_Simetrica_Encriptada_Base64M = Convert.ToBase64String(byEncriptado_Chave_Simetrica);

                return true;
            }


            /// <summary>
            /// Computes the SHA-1 digest of the current message bytes and shows the message and
            /// digest. It throws if Mensagem was never set.
            /// </summary>
            public void Gerar_HASH()
            {
                SHA1 oSHA = SHA1.Create();

                byMensagem_HashM = oSHA.ComputeHash(byMensagemM);

                Util.Apresentar("Gerar_HASH", "Mensagem (ASCII)", System.Text.Encoding.UTF8.GetString(byMensagemM));
                Util.Apresentar("          ", "Mensagem (HEXA)", Util.Converter_Em_String_Hexadecimal(byMensagem_HashM));
                Util.Apresentar("          ", "HASH (ASCII)", System.Text.Encoding.UTF8.GetString(byMensagem_HashM));

                oSHA.Clear();
            }


            /// <summary>
            /// Wraps the selected key buffer in a read-only OpenSSL memory BIO. ptrBIOM is reset to
            /// zero first, so a failed call leaves nothing for Libertar to free.
            /// </summary>
            bool Criar_BIO_Chave(ChaveE enChaveP)
            {
                //Indica que não existe a estructura BIO
                ptrBIOM = IntPtr.Zero;

                //Codifica a chave privada?? em BIO
                switch(enChaveP)
                {
                    case ChaveE.PrivadaE:
                        // The buffer length is passed explicitly, so the PEM text needs no
                        // terminating zero.
                        ptrBIOM = Externas.BIO_new_mem_buf(byChave_PrivadaM, byChave_PrivadaM.Length);
                        break;

                    case ChaveE.PublicaE:
                        ptrBIOM = Externas.BIO_new_mem_buf(byChave_PublicaM, byChave_PublicaM.Length);
                        break;
                }

                //Se a estructura BIO é zero...
                if (ptrBIOM == IntPtr.Zero)
                {
                    Util.Apresentar("Criar_BIO_Chave", "ERRO", "Não foi possivel criar a estructura BIO!");
                    return false;
                }

                Util.Apresentar("Criar_BIO_Chave", "Criou a estructura BIO para chave privada!", "");

                return true;
            }


            /// <summary>
            /// Parses the PEM text in the BIO into a native RSA handle. A private key uses the
            /// traditional RSA private key reader, and a public key uses the SubjectPublicKeyInfo
            /// reader. On failure, it dumps OpenSSL's error queue to Erros_Gerar_RSA.Txt in the
            /// current directory and returns false.
            /// </summary>
            bool Converter_BIO_Chave_RSA(ChaveE enChaveP)
            {
                IntPtr IntPtr_Erro = IntPtr.Zero;
                byte[] byFicheiro_Erro = null;
                byte[] byOperador_Escrita = null;

                //Indica que não existe a estructura RSA
                ptrRSAM = IntPtr.Zero;

                //Codifica a estructura RSA a partir da estructura BIO
                switch (enChaveP)
                {
                    case ChaveE.PrivadaE:
                        // The handle is taken from the ref argument, which is reset to zero
                        // beforehand. The function's return value is ignored.
                        Externas.PEM_read_bio_RSAPrivateKey(ptrBIOM, ref ptrRSAM, IntPtr.Zero, IntPtr.Zero);
                        break;

                    case ChaveE.PublicaE:
                        Externas.PEM_read_bio_RSA_PUBKEY(ptrBIOM, ref ptrRSAM, IntPtr.Zero, IntPtr.Zero);
                        break;
                }

                if (ptrRSAM == IntPtr.Zero)
                {
                    //Registar o erro
                    IntPtr_Erro = IntPtr.Zero;

                    byFicheiro_Erro = System.Text.Encoding.UTF8.GetBytes(Directory.GetCurrentDirectory() + "\\Erros_Gerar_RSA.Txt");
                    byOperador_Escrita = System.Text.Encoding.UTF8.GetBytes("w");

                    // Mode "w" overwrites the error file on every failure, so it holds only the
                    // latest errors.
                    IntPtr_Erro = Externas.BIO_new_file(byFicheiro_Erro, byOperador_Escrita);

                    Externas.ERR_print_errors(IntPtr_Erro);

                    Externas.BIO_free(IntPtr_Erro);


                    Util.Apresentar("Converter_BIO_Chave_RSA", "ERRO", "Não foi possivel criar a estructura RSA!");

                    return false;
                }

                Util.Apresentar("Converter_BIO_Chave_RSA", "Converteu em RSA a BIO da chave!", "");

                return true;
            }


            /// <summary>
            /// Signs the stored digest with the private RSA handle. The output buffer is sized by
            /// RSA_size, which is the modulus length in bytes (128 for a 1024-bit key). The length
            /// OpenSSL reports is then used to trim the signature.
            /// </summary>
            void Processar_Digest()
            {
                byte[] byResultado;

                int inResultado = 0;

                int[] inTamanho_Real_Array;

                // Hash type identifier passed to RSA_sign. Verificar_Digest passes the same value
                // to RSA_verify, and the two must match for verification to succeed.
                int inTipo_Hash = 64;

                //Criar buffer para o resultado
                byResultado = new byte[Externas.RSA_size(ptrRSAM)];
                inTamanho_Real_Array = new int[1];


                //Encriptar com a chave privada

                inResultado = Externas.RSA_sign(inTipo_Hash, byMensagem_HashM, byMensagem_HashM.Length, byResultado, inTamanho_Real_Array, ptrRSAM);
                // siglen comes back through a one-element array, because the native function
                // writes the length into it.
                Definir_Assinatura(inTamanho_Real_Array[0], byResultado);


                Apresentar_Resultado(byAssinaturaM);
            }


            /// <summary>
            /// Recomputes the digest from the current message and checks it against the stored
            /// signature with the RSA handle. It also dumps OpenSSL's error queue to Erros.Txt in
            /// the current directory on every call, success or not.
            /// </summary>
            bool Verificar_Digest()
            {
                int inInfo;

                int inTipo_Hash = 64;

                byte[] byResultado;
                byte[] byOperador_Escrita = null;
                byte[] byFicheiro_Erro = null;


                byResultado = new byte[4000];


                IntPtr IntPtr_Erro;
                IntPtr_Erro = IntPtr.Zero;

                byFicheiro_Erro = System.Text.Encoding.UTF8.GetBytes(Directory.GetCurrentDirectory() + "\\Erros.Txt");
                byOperador_Escrita = System.Text.Encoding.UTF8.GetBytes("w");


                Gravar("Mensagem", byMensagemM);
                Gravar("Assinatura", byAssinaturaM);

                Gerar_HASH();

                inInfo = Externas.RSA_verify(inTipo_Hash, byMensagem_HashM, byMensagem_HashM.Length, byAssinaturaM, byAssinaturaM.Length, ptrRSAM);
                
                
                //Registar o erro

                IntPtr_Erro = Externas.BIO_new_file(byFicheiro_Erro, byOperador_Escrita);

                Externas.ERR_print_errors(IntPtr_Erro);

                Externas.BIO_free(IntPtr_Erro);

                Apresentar_Resultado(byResultado);


                // Any nonzero result from RSA_verify counts as verified.
                if (inInfo == 0)
                    return false;

                return true;
            }


            /// <summary>
            /// Replaces the signature with the first inTamanho_RealP bytes of the native output
            /// buffer. For example, a 128-byte buffer with a reported length of 128 is copied
            /// whole.
            /// </summary>
            void Definir_Assinatura(int inTamanho_RealP, byte[] byResultadoP)
            {
                byAssinaturaM = null;

                byAssinaturaM = new byte[inTamanho_RealP];

                System.Buffer.BlockCopy(byResultadoP, 0, byAssinaturaM, 0, inTamanho_RealP);
            }


            void Apresentar_Resultado(byte[] byMensagemP)
            {
                Util.Apresentar("Processar_Digest", "Assinatura HEXA", Util.Converter_Em_String_Hexadecimal(byMensagemP));
                Util.Apresentar("                ", "Assinatura CHAR", System.Text.Encoding.UTF8.GetString(byMensagemP));
            }


            /// <summary>
            /// Writes the bytes to &lt;current directory&gt;\&lt;name&gt;.Txt. It returns true even
            /// when writing fails, after reporting the exception message.
            /// </summary>
            bool Gravar(String teFicheiroP, byte[] byConteudoP)
            {
                try
                {
                    System.IO.File.WriteAllBytes(Directory.GetCurrentDirectory() + "\\" + teFicheiroP + ".Txt", byConteudoP);
                    return true;
                }
                catch (System.Exception oErro)
                {
                    Util.Apresentar("Gravar", "ERRO", "Não foi possivel gravar ficheiro: " + oErro.Message);
                    return true;
                }
            }


            /// <summary>
            /// Frees the native BIO and RSA handles if they are set. The fields are not cleared
            /// here; Criar_BIO_Chave and Converter_BIO_Chave_RSA reset them at the start of the
            /// next operation.
            /// </summary>
            void Libertar()
            {
                if (ptrBIOM != IntPtr.Zero)
                    Externas.BIO_free(ptrBIOM);

                if (ptrRSAM != IntPtr.Zero)
                    Externas.RSA_free(ptrRSAM);

                Util.Apresentar("Libertar", "Sucesso!", "");
            }


            /// <summary>
            /// Loads private key bytes from a fixed file path, returning false on a short read or
            /// any exception.
            /// </summary>
            bool Ler_Chave_Privada()
            {
                try
                {
                    FileStream oFicheiro = System.IO.File.OpenRead(@"D:\RSA\02_Chaves\01_ChilKat\05_ChavePrivada.pem");

                    byChave_PrivadaM = new byte[oFicheiro.Length];
                    int inResultado = oFicheiro.Read(byChave_PrivadaM, 0, byChave_PrivadaM.Length);//Lê todo o ficheiro

                    oFicheiro.Close();

                    if (inResultado != byChave_PrivadaM.Length)
                    {
                        Util.Apresentar("Ler_Chave_Privada", "ERRO", "Não foi possivel ler todo o conteudo do ficheiro com a chave privada!");
                        return false;
                    }


                    Util.Apresentar("Ler_Chave_Privada", "Chave privada (bytes)", byChave_PrivadaM.Length.ToString());
                    return true;
                }
                catch (Exception oErro)
                {
                    Util.Apresentar("Ler_Chave_Privada", "ERRO", "Erro a ler a chave privada!\n" + oErro.Message);
                    return false;
                }
            }




            /// <summary>
            /// Gets the private key PEM text from Chaves.Pem.Privada for the current Natureza and
            /// stores it as UTF-8 bytes for Criar_BIO_Chave.
            /// </summary>
            void Obter_Chave_Privada()
            {
                Chaves.Pem.Privada oChavePrivada = new Chaves.Pem.Privada();
                oChavePrivada.Natureza = this.enNaturezaM;

                byChave_PrivadaM = System.Text.Encoding.UTF8.GetBytes(oChavePrivada.Chave());

                Util.Apresentar("Obter_Chave_Privada", "Chave privada (bytes)", byChave_PrivadaM.Length.ToString());
            }




            /// <summary>
            /// Loads public key bytes from a fixed file path and shows them, returning false on a
            /// short read or any exception.
            /// </summary>
            bool Ler_Chave_Publica()
            {
                try
                {
                    FileStream oFicheiro = System.IO.File.OpenRead(@"D:\RSA\02_Chaves\01_ChilKat\06_ChavePublica.pem");

                    byChave_PublicaM = new byte[oFicheiro.Length];
                    int inResultado = oFicheiro.Read(byChave_PublicaM, 0, byChave_PublicaM.Length);//Lê todo o ficheiro

                    oFicheiro.Close();

                    if (inResultado != byChave_PublicaM.Length)
                    {
                        Util.Apresentar("Ler_Chave_Publica", "ERRO", "Não foi possivel ler todo o conteudo do ficheiro com a chave publica!");
                        return false;
                    }


                    Util.Apresentar("Ler_Chave_Publica", "Chave publica (ASCII)", System.Text.Encoding.UTF8.GetString(byChave_PublicaM));
                    return true;
                }
                catch (Exception oErro)
                {
                    Util.Apresentar("Ler_Chave_Publica", "ERRO", "Erro a ler a chave publica!\n" + oErro.Message);
                    return false;
                }
            }


            /// <summary>
            /// Gets the public key PEM text from Chaves.Pem.Publica for the current Natureza and
            /// stores it as UTF-8 bytes for Criar_BIO_Chave.
            /// </summary>
            private void Obter_Chave_Publica()
            {
                Chaves.Pem.Publica oChavePublica = new Chaves.Pem.Publica();
                oChavePublica.Natureza = this.enNaturezaM;

                byChave_PublicaM = System.Text.Encoding.UTF8.GetBytes(oChavePublica.Chave());

                Util.Apresentar("Obter_Chave_Publica", "Chave publica (ASCII)", System.Text.Encoding.UTF8.GetString(byChave_PublicaM));
            }


            /// <summary>
            /// P/Invoke declarations for the native OpenSSL library libeay32.dll. The methods above
            /// call only some of them.
            /// </summary>
            private class Externas
            {
                [DllImport("libeay32.dll")]
                public static extern IntPtr BIO_new_mem_buf([In]byte[] buf, int len);

                [DllImport("libeay32.dll")]
                public static extern IntPtr PEM_read_bio_RSA_PUBKEY([In] IntPtr bp, [In, Out] ref IntPtr x, IntPtr cb, IntPtr u);

                [DllImport("libeay32.dll")]
                public static extern IntPtr PEM_read_bio_RSAPublicKey([In] IntPtr bp, [In, Out] ref IntPtr x, IntPtr cb, IntPtr u);

                [DllImport("libeay32.dll")]
                public static extern IntPtr PEM_read_bio_RSAPrivateKey([In] IntPtr bp, [In, Out] ref IntPtr x, IntPtr cb, IntPtr u);

                [DllImport("libeay32.dll")]
                public static extern int RSA_size(IntPtr rsa);

                [DllImport("libeay32.dll")]
                public static extern int RSA_private_encrypt(int inputSize, [In]byte[] input, [In, Out]byte[] output, IntPtr rsa, int padding);

                [DllImport("libeay32.dll")]
                public static extern int RSA_public_decrypt(int inputSize, [In]byte[] input, [In, Out]byte[] output, IntPtr rsa, int padding);

                [DllImport("libeay32.dll")]
                public static extern int RSA_sign(int type, [In]byte[] input, [In]int m_len, [In, Out]byte[] sigret, [In, Out]int[] siglen, IntPtr rsa);

                [DllImport("libeay32.dll")]
                public static extern int RSA_verify(int type, [In]byte[] input, [In]int m_len, [In]byte[] sigbuf, [In]int siglen, IntPtr rsa);

                [DllImport("libeay32.dll")]
                public static extern int EVP_VerifyFinal(IntPtr ctx, [In]byte[] sigbuf, [In]int siglen, IntPtr pkey);

                [DllImport("libeay32.dll")]
                public static extern long ERR_get_error();

                [DllImport("libeay32.dll")]
                public static extern void ERR_error_string([In] long e, [In, Out] byte[] buf);

                [DllImport("libeay32.dll")]
                public static extern byte[] ERR_error_string_n([In] long e, [In, Out] byte[] buf, [In] int n);

                [DllImport("libeay32.dll")]
                public static extern IntPtr BIO_new_file([In] byte[] filename, [In] byte[] mode);

                [DllImport("libeay32.dll")]
                public static extern void ERR_print_errors(IntPtr bp);

                [DllImport("libeay32.dll")]
                public static extern int BIO_free(IntPtr bio);

                [DllImport("libeay32.dll")]
                public static extern void RSA_free(IntPtr rsa);

                [DllImport("libeay32.dll")]
                public static extern int RAND_bytes([Out] Byte[] buf, [In] int num);

                [DllImport("libeay32.dll")]
                public static extern void RAND_screen();
            }
        }



        /// <summary>
        /// Signs, verifies, hashes and RSA-encrypts the message with managed RSA objects from
        /// Chaves.Pem for a 1024-bit key. Decryption reads Mensagem_Encriptada back into the
        /// message bytes.
        /// </summary>
        internal class Net
        {
            private byte[] byMensagemM = null;
            private byte[] byMensagem_HashM = null;
            private byte[] byAssinaturaM = null;

            private string teMensagem_EncriptadaM = null;


            /// <summary>
            /// Key size in bits. It sets the block lengths in Encriptar and the Base64 chunk size
            /// in Desencriptar, so both must agree with the real key size.
            /// </summary>
            private static int Tamanho_ChaveC = 1024;

            private Chaves.NaturezaE enNaturezaM = Chaves.NaturezaE.ActivexC;


            public string Mensagem
            {
                get
                {
                    // After Desencriptar this returns the decrypted text, because that method
                    // replaces byMensagemM.
                    return System.Text.Encoding.UTF8.GetString(byMensagemM);
                }
                set
                {
                    byMensagemM = System.Text.Encoding.UTF8.GetBytes(value);
                }
            }

            public string Mensagem_Hash
            {
                get
                {
                    return Convert.ToBase64String(byMensagem_HashM);
                }
            }

            public string Assinatura
            {
                get
                {
                    return Convert.ToBase64String(byAssinaturaM);
                }

                set
                {
                    byAssinaturaM = Convert.FromBase64String(value);
                }
            }


            public string Mensagem_Encriptada
            {
                get
                {
                    return teMensagem_EncriptadaM;
                }
            }

            public Chaves.NaturezaE Natureza
            {
                set
                {
                    this.enNaturezaM = value;
                }
            }


            /// <summary>
            /// Signs the UTF-8 message bytes with SHA-1, using the private key from Chaves.Pem for
            /// the current Natureza.
            /// </summary>
            public void Assinar()
            {
                Chaves.Pem.Privada oChavePrivada = new Chaves.Pem.Privada();
                oChavePrivada.Natureza = this.enNaturezaM;

                this.byAssinaturaM = oChavePrivada.RSA(Tamanho_ChaveC).SignData(this.byMensagemM, "SHA1");
                oChavePrivada = null;
            }


            public bool Verificar()
            {
                Chaves.Pem.Publica oChavePublica = new Chaves.Pem.Publica();
                oChavePublica.Natureza = this.enNaturezaM;

                // Returns true only if the stored signature matches a SHA-1 signature of the
                // current message under the public key.
                return oChavePublica.RSA(Tamanho_ChaveC).VerifyData(this.byMensagemM, "SHA1", this.byAssinaturaM);
            }


            /// <summary>
            /// Stores the SHA-1 digest of the message, read as Base64 through Mensagem_Hash.
            /// </summary>
            public void Gerar_Hash()
            {
                System.Security.Cryptography.SHA1 oSHA = new SHA1CryptoServiceProvider();

                byMensagem_HashM = oSHA.ComputeHash(byMensagemM);
            }


            /// <summary>
            /// Splits the message into chunks and RSA-encrypts each with OAEP. Each ciphertext's
            /// bytes are reversed and Base64-encoded, and all chunks are joined into one string.
            /// </summary>
            public void Encriptar()
            {
                Chaves.Pem.Privada oChavePrivada = new Chaves.Pem.Privada();
                oChavePrivada.Natureza = this.enNaturezaM;
                

                int intKeyLength = Tamanho_ChaveC / 8;
                // OAEP with SHA-1 takes 42 bytes of overhead, so a 128-byte key leaves 86 bytes of
                // plaintext per block.
                int intBlockLength = intKeyLength - 42;

                // Example: a 200-byte message gives 200/86 = 2, so the loop runs for i = 0, 1, 2,
                // with blocks of 86, 86 and 28 bytes. When the length is an exact multiple of 86,
                // the last pass uses a zero-length block.
                int intRecursividade = this.byMensagemM.Length / intBlockLength;

                StringBuilder stRetorno = new StringBuilder();

                byte[] byBlock;

                for (int i = 0; i <= intRecursividade; i++)
                {
                    // A block is the full 86 bytes, or whatever remains after i full blocks if
                    // that is less.
                    byBlock = new Byte[((this.byMensagemM.Length - (intBlockLength * i)) > intBlockLength) ? intBlockLength : (this.byMensagemM.Length - (intBlockLength * i))];

                    System.Buffer.BlockCopy(this.byMensagemM, (intBlockLength * i), byBlock, 0, (byBlock.Length < this.byMensagemM.Length ? byBlock.Length : this.byMensagemM.Length));

                    // Encrypt uses the public components of the private key object. Each block
                    // yields 128 bytes, which is 172 Base64 characters.
                    byte[] encryptedBytes = oChavePrivada.RSA(Tamanho_ChaveC).Encrypt(byBlock, true);
                    // Reversed byte order; Desencriptar reverses it again before decrypting.
                    Array.Reverse(encryptedBytes);
                    stRetorno.Append(Convert.ToBase64String(encryptedBytes));
                }

                teMensagem_EncriptadaM = stRetorno.ToString();
            }


            /// <summary>
            /// Undoes Encriptar: it cuts Mensagem_Encriptada into fixed-size Base64 chunks,
            /// reverses each decoded chunk and decrypts it with OAEP. The plaintext pieces are
            /// joined into the message bytes.
            /// </summary>
            public void Desencriptar()
            {
                Chaves.Pem.Privada oChavePrivada = new Chaves.Pem.Privada();
                oChavePrivada.Natureza = this.enNaturezaM;

                int intBase64BlockSize;
                int intIterations;

                System.Collections.ArrayList arrRetorno = new System.Collections.ArrayList();

                // Base64 length of one key-sized ciphertext. 128 bytes is not a multiple of 3, so
                // (128/3)*4+4 = 42*4+4 = 172 characters.
                intBase64BlockSize = ((((Tamanho_ChaveC / 8) % 3) != 0) ?
                  (((Tamanho_ChaveC / 8) / 3) * 4) + 4 : ((Tamanho_ChaveC / 8) / 3) * 4);

                // Integer division drops any trailing characters that do not fill a whole
                // 172-character chunk.
                intIterations = this.teMensagem_EncriptadaM.Length / intBase64BlockSize;

                byte[] byEncryptedData;

                for (int i = 0; i < intIterations; i++)
                {
                    byEncryptedData = Convert.FromBase64String(
                       this.teMensagem_EncriptadaM.Substring(intBase64BlockSize * i, intBase64BlockSize));

                    Array.Reverse(byEncryptedData);
                    arrRetorno.AddRange(oChavePrivada.RSA(Tamanho_ChaveC).Decrypt(byEncryptedData, true));
                }


                // Copies the collected bytes into a byte array that replaces the message, so
                // Mensagem returns the decrypted text.
                this.byMensagemM = arrRetorno.ToArray(Type.GetType("System.Byte")) as byte[];
            }
        }


    }
}
