using System;
using Xunit;

namespace Assinaturas
{
    public class AssinaturasTestes
    {
        [Fact]
        public void Assinar_Verificar()
        {
            OperacaoI oOperacao = new Operacao();
            string teMensagem = "2026-12-13;2026-12-13T10:00:00;FT A/1;12.30;";

            string teAssinatura = oOperacao.Assinar(teMensagem);

            Assert.Equal(128, Convert.FromBase64String(teAssinatura).Length);
            Assert.True(oOperacao.Verificar(teMensagem, teAssinatura));
            Assert.False(oOperacao.Verificar(teMensagem.Replace("12.30", "12.31"), teAssinatura));
        }
    }
}
