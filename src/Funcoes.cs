using System;
using System.IO;
using nfsetipos;

namespace Funcoes
{
    public static class Rotinas
    {
        /// <summary>
        /// ABRASF-style reply for an operation that the plug-in does not offer, for example
        /// "EnviarLoteRpsSincrono" gives an EnviarLoteRpsSincronoResposta.
        /// </summary>
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno>" +
                   "<Codigo>E99</Codigo>" +
                   "<Mensagem>Operação " + operacao + " não implementada para este provedor.</Mensagem>" +
                   "<Correcao>Utilize uma operação disponível para este provedor.</Correcao>" +
                   "</MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }

    public static class FunGenericas
    {
        /// <summary>
        /// Complement of the configurator for one CNPJ: the line "campo=valor" of configurador/{cnpj}.ini. Gives ""
        /// when the file or the key is missing.
        /// </summary>
        public static string BuscaComplementosConfigurador(string cnpj, string campo)
        {
            string arquivo = Path.Combine("configurador", cnpj + ".ini");
            if (!File.Exists(arquivo))
                return "";
            foreach (string linha in File.ReadAllLines(arquivo))
            {
                int pos = linha.IndexOf('=');
                if (pos > 0 && linha.Substring(0, pos).Trim() == campo)
                    return linha.Substring(pos + 1);
            }
            return "";
        }

        /// <summary>
        /// Value of the field campo in the envelope's complement of one RPS (numero, serie, tipo), or null when the
        /// RPS has no complement or the complement has no such field.
        /// </summary>
        public static string BuscaCampoComplementoRps(BeltaroEnviarLoteRpsEnvio envio, string campo, string numero, string serie, sbyte tipo)
        {
            if (envio.ComplementoRps == null)
                return null;
            foreach (tcComplementoRps complemento in envio.ComplementoRps)
            {
                tcIdentificacaoRps rps = complemento.IdentificacaoRps;
                if (rps == null || rps.Numero != numero || rps.Serie != serie || rps.Tipo != tipo || complemento.Campo == null)
                    continue;
                foreach (tcCampo item in complemento.Campo)
                    if (item.Nome == campo)
                        return item.Valor;
            }
            return null;
        }
    }
}
