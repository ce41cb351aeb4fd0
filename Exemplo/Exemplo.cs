// Exemplo: faz o papel do programa de facturação que carrega a biblioteca por COM (ProgId "Operacao"),
// que aqui não existe. Chama pelo nome o método de OperacaoI dado no primeiro argumento, com os
// restantes argumentos convertidos nos tipos dos seus parâmetros (como um cliente IDispatch), e
// apresenta o que devolve e, depois, o valor de cada método de OperacaoI sem parâmetros.
using System;
using System.Reflection;

namespace Assinaturas
{
    class Exemplo
    {
        static void Main(string[] laArgumentosP)
        {
            OperacaoI oOperacao = new Operacao();

            MethodInfo oMetodo = typeof(OperacaoI).GetMethod(laArgumentosP[0]);
            ParameterInfo[] laParametros = oMetodo.GetParameters();
            object[] laValores = new object[laParametros.Length];

            for (int inI = 0; inI < laParametros.Length; inI++)
            {
                laValores[inI] = Convert.ChangeType(laArgumentosP[inI + 1], laParametros[inI].ParameterType);
            }

            Console.WriteLine(oMetodo.Invoke(oOperacao, laValores));

            //Respostas
            foreach (MethodInfo oLeitura in typeof(OperacaoI).GetMethods())
            {
                if (oLeitura.GetParameters().Length == 0)
                {
                    Console.WriteLine(oLeitura.Name + ": " + oLeitura.Invoke(oOperacao, null));
                }
            }
        }
    }
}
