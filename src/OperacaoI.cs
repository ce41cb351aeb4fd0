/*
 * Declares the dispatch interface through which COM clients call the Operacao object: signing and
 * verification, header encryption, and send methods each paired with a method that returns the
 * stored reply.
 */
using System;
using System.Runtime.InteropServices;

namespace Assinaturas
{
    /// <summary>
    /// InterfaceIsIDispatch makes calls late-bound through IDispatch, so clients look members up by
    /// these DispIds; renumbering them or changing the Guid breaks clients built against them.
    /// </summary>
    [Guid("9a806a1d-165e-4067-9877-9128439606d4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface OperacaoI
    {
        //Assinaturas
        [DispId(1)]
        string Assinar(String teMensagemP);
        [DispId(2)]
        bool Verificar(String teMensagemP, String teAssinaturaP);

        //Encriptação
        [DispId(3)]
        bool Encriptar_Dados_Cabecalho_WS(String teCaminho_Chave_PublicaP, string teChaveP);
        [DispId(4)]
        string Chave_Encriptada_Base64();
        [DispId(5)]
        string Data_Encriptada_Base64();
        [DispId(6)]
        string Chave_Simetrica_Encriptada_Base64();
        [DispId(7)]
        bool Enviar(String teCaminho_GestocP, String teMensagemP);
        /// <summary>
        /// Returns only Enviar's reply; ATCUDRegistar has its own reply method.
        /// </summary>
        [DispId(8)]
        String Resposta();
        [DispId(9)]
        bool RedeInnov_Enviar(string teUtilizadorP, string teChaveP, string teMetodoP, string teDadosP, string teCaminho_GestocP, string teApiP);
        [DispId(10)]
        string RedeInnov_Resposta();
        [DispId(11)]
        bool Audaflow_Enviar(String teFicheiro_CaminhoP);
        [DispId(12)]
        string Audaflow_Resposta();
        [DispId(13)]
        bool Artigos_Pneus_Enviar(string teUtilizadorP, string teChaveP, string teMetodoP, string teDadosP, string teCaminho_GestocP, string teApiP, bool loPneusP);
        /// <summary>
        /// Returns the same stored reply as RedeInnov_Resposta.
        /// </summary>
        [DispId(14)]
        string Artigos_Pneus_Resposta();
        [DispId(15)]
        bool ATCUDRegistar(String teURLP, String teCaminho_GestocP, String teMensagemP);
        [DispId(16)]
        String ATCUDRegistarResposta();
    }
}
