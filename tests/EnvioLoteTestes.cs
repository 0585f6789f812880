/*
 * Drives plugin_digifred_rtc.BeltaroEnviarLoteRps end to end. Each test instance starts a
 * ServicoDigifred on a free loopback port and builds a batch from Rps and Lote; a test may also
 * add a configurador file or ComplementoRps fields before sending. Rejections are checked in the
 * ABRASF answer, and acceptances in the national NFSe that the service kept in Aceitos, read back
 * as an XElement. The service must be started before any send, which the constructor does, and
 * Dispose closes it before the base class runs its own cleanup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using digifred;
using nfsetipos;
using Xunit;

namespace testes
{
    /// <summary>BeltaroEnviarLoteRps against the stand-in Digifred service, started here on a free port.</summary>
    public class EnvioLoteTestes : PastaDeTrabalho
    {
        private const string CNPJ = "12345678000199";
        private static readonly XNamespace NFSE = "http://www.sped.fazenda.gov.br/nfse";
        private static readonly XNamespace ABRASF = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// One service per test instance, so Aceitos starts empty and the first NFSe accepted gets
        /// protocol 1.
        /// </summary>
        private readonly ServicoDigifred servico;
        private readonly string url;

        public EnvioLoteTestes()
        {
            int porta = PortaLivre();
            url = "http://127.0.0.1:" + porta + "/";
            servico = new ServicoDigifred(porta);
            servico.Iniciar();
        }

        private static int PortaLivre()
        {
            // Port 0 lets the system pick an unused port, which is read back from LocalEndpoint;
            // stopping the TcpListener frees that port so the HttpListener can take it.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            return porta;
        }

        public override void Dispose()
        {
            // Closing the listener makes GetContext throw in the service's Atender loop, which
            // then returns and ends its background thread.
            servico.Parar();
            base.Dispose();
        }

        /// <summary>
        /// Every RPS carries the same data: 1000.00 in services, 50.00 of ISS at rate 5.00,
        /// IssRetido 2, item 010701 and a tomador with a CPF. The one date serves as both issue
        /// date and competence.
        /// </summary>
        private static tcDeclaracaoPrestacaoServico Rps(string numero, DateTime emissao)
        {
            tcEndereco endereco = new tcEndereco { Endereco = "Rua A", Numero = "10", Bairro = "Centro", CodigoMunicipio = 4314902, Uf = "RS", Cep = "90000000" };
            return new tcDeclaracaoPrestacaoServico { InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico
            {
                Rps = new tcInfRps { IdentificacaoRps = new tcIdentificacaoRps { Numero = numero, Serie = "A1", Tipo = 1 }, DataEmissao = emissao },
                Competencia = emissao,
                Servico = new tcDadosServico
                {
                    Valores = new tcValoresDeclaracaoServico { ValorServicos = 1000.00m, ValorIss = 50.00m, Aliquota = 5.00m },
                    IssRetido = 2, ItemListaServico = "010701", Discriminacao = "Suporte técnico", CodigoMunicipio = 4314902, ExigibilidadeISS = 1,
                },
                Prestador = new tcIdentificacaoPessoaEmpresa { CpfCnpj = new tcCpfCnpj { Item = CNPJ, ItemElementName = ItemChoiceType.Cnpj }, InscricaoMunicipal = "123" },
                Tomador = new tcDadosTomador
                {
                    IdentificacaoTomador = new tcIdentificacaoPessoaEmpresa { CpfCnpj = new tcCpfCnpj { Item = "12345678909", ItemElementName = ItemChoiceType.Cpf } },
                    RazaoSocial = "Cliente", Endereco = endereco, Contato = new tcContato { Telefone = "5133334444", Email = "cliente@exemplo.com" },
                },
                OptanteSimplesNacional = 2,
            } };
        }

        /// <summary>
        /// QuantidadeRps is taken from the array length so that count and list agree; the lot
        /// complement supplies the provider's name, contact and address.
        /// </summary>
        private static BeltaroEnviarLoteRpsEnvio Lote(params tcDeclaracaoPrestacaoServico[] rps)
        {
            return new BeltaroEnviarLoteRpsEnvio
            {
                EnviarLoteRpsEnvio = new EnviarLoteRpsEnvio { LoteRps = new tcLoteRps
                {
                    CpfCnpj = new tcCpfCnpj { Item = CNPJ, ItemElementName = ItemChoiceType.Cnpj }, InscricaoMunicipal = "123", QuantidadeRps = rps.Length, ListaRps = rps,
                } },
                ComplementoLote = new tcComplementoLote { NomeMunicipioPrestador = "Porto Alegre", DadosPrestador = new tcDadosPrestador
                {
                    RazaoSocial = "Prestador Ltda", Contato = new tcContato { Telefone = "5130001000", Email = "nfse@prestador.com" },
                    Endereco = new tcEndereco { Endereco = "Av. B", Numero = "1", Bairro = "Centro", CodigoMunicipio = 4314902, Uf = "RS", Cep = "90010000" },
                } },
            };
        }

        /// <summary>
        /// Always the first RPS of the batch.
        /// </summary>
        private static tcInfDeclaracaoPrestacaoServico Declaracao(BeltaroEnviarLoteRpsEnvio envio)
        {
            return envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
        }

        /// <summary>
        /// One file per provider, named by CNPJ, with key=value lines such as calculaPisCofins=sim.
        /// </summary>
        private static void Configurador(string linhas)
        {
            Directory.CreateDirectory("configurador");
            File.WriteAllText(Path.Combine("configurador", CNPJ + ".ini"), linhas);
        }

        /// <summary>
        /// Arguments alternate name and value, and integer division drops an unpaired last name, so
        /// three arguments give one Campo. Series A1 and type 1 match the RPS that Rps builds.
        /// </summary>
        private static tcComplementoRps Complemento(string numero, params string[] nomesEValores)
        {
            tcCampo[] campos = new tcCampo[nomesEValores.Length / 2];
            for (int i = 0; i < campos.Length; i++)
                campos[i] = new tcCampo { Nome = nomesEValores[2 * i], Valor = nomesEValores[2 * i + 1] };
            return new tcComplementoRps { IdentificacaoRps = new tcIdentificacaoRps { Numero = numero, Serie = "A1", Tipo = 1 }, Campo = campos };
        }

        private XElement Enviar(BeltaroEnviarLoteRpsEnvio envio, string endereco = null)
        {
            string resposta = null;
            // A fresh plugin for each send; without an address, the request goes to this test's
            // service.
            new plugins.plugin_digifred_rtc().BeltaroEnviarLoteRps(envio, endereco ?? url, null, ref resposta);
            return XElement.Parse(resposta);
        }

        /// <summary>Sends the batch and answers the NFSe that the service accepted.</summary>
        private XElement EnviarNfse(BeltaroEnviarLoteRpsEnvio envio)
        {
            // Asserts acceptance first, then reparses the last NFSe accepted, which for a two-RPS
            // batch is the second one.
            Assert.NotNull(Enviar(envio).Element(ABRASF + "Protocolo"));
            return XElement.Parse(servico.Aceitos.Last().OuterXml);
        }

        /// <summary>Text of the element reached by the names below the first element of that name.</summary>
        private static string Valor(XElement raiz, params string[] nomes)
        {
            // First throws when nomes[0] is absent, and a missing middle name makes the next
            // Element call throw; only a missing last name returns null.
            XElement e = raiz.Descendants(NFSE + nomes[0]).First();
            foreach (string nome in nomes.Skip(1))
                e = e.Element(NFSE + nome);
            return e == null ? null : e.Value;
        }

        [Fact]
        public void LoteAceitoRespondeProtocoloEGravaLotes()
        {
            XElement resposta = Enviar(Lote(Rps("15", new DateTime(2026, 3, 10))));

            Assert.Equal(ABRASF + "EnviarLoteRpsResposta", resposta.Name);
            Assert.Equal("15", resposta.Element(ABRASF + "NumeroLote").Value);
            Assert.NotEmpty(resposta.Element(ABRASF + "DataRecebimento").Value);
            // Protocol 1 because this service has accepted one NFSe; NumeroLote 15 is the nDPS it
            // read.
            Assert.Equal("1", resposta.Element(ABRASF + "Protocolo").Value);
            // A file named from RPS number 15 and series A1 is expected under lotes/ and the CNPJ.
            Assert.True(File.Exists(Path.Combine("lotes", CNPJ, "15.A1.1")));
            XElement nfse = XElement.Parse(servico.Aceitos.Single().OuterXml);
            Assert.Equal(NFSE + "NFSe", nfse.Name);
            Assert.Equal(CNPJ, Valor(nfse, "emit", "CNPJ"));
            Assert.Equal("15", Valor(nfse, "infDPS", "nDPS"));
        }

        [Fact]
        public void LoteRecusadoRespondeCadaMensagem()
        {
            BeltaroEnviarLoteRpsEnvio envio = Lote(Rps("16", new DateTime(2026, 3, 10)));
            // A zero service value fails the positive-value check (E04), and 01.07, five
            // characters with dots, fails the six-digit check (E03); E03 comes first because
            // GerarNfse runs its checks in that order.
            Declaracao(envio).Servico.Valores.ValorServicos = 0;
            Declaracao(envio).Servico.ItemListaServico = "01.07";

            XElement[] mensagens = Enviar(envio).Element(ABRASF + "ListaMensagemRetorno").Elements(ABRASF + "MensagemRetorno").ToArray();

            Assert.Equal(new[] { "E03", "E04" }, mensagens.Select(m => m.Element(ABRASF + "Codigo").Value));
            // The E03 text quotes the code it rejected, so 01.07 must have reached cTribNac.
            Assert.Contains("01.07", mensagens[0].Element(ABRASF + "Mensagem").Value);
            Assert.All(mensagens, m => Assert.NotEmpty(m.Element(ABRASF + "Correcao").Value));
            // GerarNfse adds to Aceitos only after every check passes.
            Assert.Empty(servico.Aceitos);
        }

        [Fact]
        public void RespostaIlegivelViraE99()
        {
            // A separate listener answers one request with a GerarNfseResult that is plain text
            // instead of an ABRASF answer; the plugin must turn this into E99.
            int porta = PortaLivre();
            HttpListener ilegivel = new HttpListener();
            ilegivel.Prefixes.Add("http://127.0.0.1:" + porta + "/");
            ilegivel.Start();
            Task.Run(() =>
            {
                HttpListenerContext contexto = ilegivel.GetContext();
                byte[] dados = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GerarNfseResponse xmlns=\"urn:digifred:nfse\">" +
                    "<GerarNfseResult>Servico indisponivel</GerarNfseResult><chave /></GerarNfseResponse></s:Body></s:Envelope>");
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(dados, 0, dados.Length);
                contexto.Response.Close();
            });

            XElement mensagem = Enviar(Lote(Rps("19", new DateTime(2026, 3, 10))), "http://127.0.0.1:" + porta + "/").Descendants(ABRASF + "MensagemRetorno").Single();
            // Closed only after the send returns, because the single answer is given from the
            // background task.
            ilegivel.Close();

            Assert.Equal("E99", mensagem.Element(ABRASF + "Codigo").Value);
            Assert.NotEmpty(mensagem.Element(ABRASF + "Correcao").Value);
        }

        [Fact]
        public void LoteDeDoisRpsTomaCadaRpsNaSuaVez()
        {
            // The two RPS differ in date and item code, so the NFSe checked can only be the second
            // one.
            tcDeclaracaoPrestacaoServico segundo = Rps("18", new DateTime(2026, 4, 2));
            segundo.InfDeclaracaoPrestacaoServico.Servico.ItemListaServico = "140101";

            XElement nfse = EnviarNfse(Lote(Rps("17", new DateTime(2026, 3, 10)), segundo));

            Assert.Equal("140101", Valor(nfse, "infNFSe", "xTribNac"));
            // The second RPS's date, at midnight, is expected as dhProc.
            Assert.StartsWith("2026-04-02T00:00:00", Valor(nfse, "infNFSe", "dhProc"));
            Assert.Equal("18", Valor(nfse, "infDPS", "nDPS"));
            // Each RPS of the batch is expected to leave its own file.
            Assert.True(File.Exists(Path.Combine("lotes", CNPJ, "17.A1.1")));
            Assert.True(File.Exists(Path.Combine("lotes", CNPJ, "18.A1.1")));
        }

        [Fact]
        public void CompetenciaFicaNoDiaComFusoNegativo()
        {
            string fusoAnterior = Environment.GetEnvironmentVariable("TZ");
            // TZ sets the local zone on Unix-like systems, and ClearCachedData makes TimeZoneInfo
            // read it again. America/Sao_Paulo is behind UTC, so a date taken as UTC midnight and
            // shown in local time would fall on 9 March.
            Environment.SetEnvironmentVariable("TZ", "America/Sao_Paulo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                XElement nfse = EnviarNfse(Lote(Rps("27", new DateTime(2026, 3, 10))));

                Assert.Equal("2026-03-10", Valor(nfse, "infDPS", "dCompet"));
            }
            finally
            {
                // Restores the previous zone, or removes TZ if it was unset, and clears the cache
                // again so that later tests see the original local time.
                Environment.SetEnvironmentVariable("TZ", fusoAnterior);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void PrestadorDeAlagoasVaiComUfAL()
        {
            BeltaroEnviarLoteRpsEnvio envio = Lote(Rps("28", new DateTime(2026, 3, 10)));
            // The emitter's UF is expected to follow the provider address in the lot complement.
            envio.ComplementoLote.DadosPrestador.Endereco.Uf = "AL";

            Assert.Equal("AL", Valor(EnviarNfse(envio), "emit", "enderNac", "UF"));
        }

        /// <summary>
        /// With IssRetido 1, the net value is 1000.00 − 50.00 = 950.00 and tpRetISSQN is 2; with 2,
        /// the net value stays 1000.00 and tpRetISSQN is 1.
        /// </summary>
        [Theory]
        [InlineData(1, "950.00", "2")]
        [InlineData(2, "1000.00", "1")]
        public void ValorLiquidoDescontaIssSoQuandoRetido(sbyte issRetido, string vLiq, string tpRetISSQN)
        {
            BeltaroEnviarLoteRpsEnvio envio = Lote(Rps("20", new DateTime(2026, 3, 10)));
            Declaracao(envio).Servico.IssRetido = issRetido;

            XElement nfse = EnviarNfse(envio);

            Assert.Equal(vLiq, Valor(nfse, "infNFSe", "valores", "vLiq"));
            Assert.Equal(tpRetISSQN, Valor(nfse, "tribMun", "tpRetISSQN"));
        }

        /// <summary>
        /// Each row gives OptanteSimplesNacional and RegimeEspecialTributacao, then the expected
        /// opSimpNac, regEspTrib, regApTribSN, the totTrib child that must be present, and pAliq.
        /// regApTribSN 2 and pAliq 5.00 appear only in the rows whose expected opSimpNac is 3.
        /// </summary>
        [Theory]
        [InlineData(2, 0, "1", "0", null, "indTotTrib", null)]
        [InlineData(1, 5, "2", "0", null, "vTotTrib", null)]
        [InlineData(1, 3, "3", "6", "2", "vTotTrib", "5.00")]
        [InlineData(1, 4, "3", "1", "2", "vTotTrib", "5.00")]
        public void RegimeESimplesNacional(sbyte optante, sbyte regime, string opSimpNac, string regEspTrib, string regApTribSN, string totTrib, string pAliq)
        {
            // regApTribSN comes from the configurador, not from the batch.
            Configurador("regApTribSN=2\n");
            BeltaroEnviarLoteRpsEnvio envio = Lote(Rps("21", new DateTime(2026, 3, 10)));
            Declaracao(envio).OptanteSimplesNacional = optante;
            Declaracao(envio).RegimeEspecialTributacao = regime;
            // ISS is retained in every row.
            Declaracao(envio).Servico.IssRetido = 1;

            XElement nfse = EnviarNfse(envio);

            Assert.Equal(opSimpNac, Valor(nfse, "regTrib", "opSimpNac"));
            Assert.Equal(regEspTrib, Valor(nfse, "regTrib", "regEspTrib"));
            Assert.Equal(regApTribSN, Valor(nfse, "regTrib", "regApTribSN"));
            Assert.NotNull(nfse.Descendants(NFSE + "totTrib").Single().Element(NFSE + totTrib));
            Assert.Equal(pAliq, Valor(nfse, "tribMun", "pAliq"));
        }

        /// <summary>
        /// With calculaPisCofins=sim, PIS is 48050.00 × 0.65% = 312.325, expected as 312.33, and
        /// COFINS is expected as 1441.50, which is 3% of the same base; without that setting, the
        /// given 5.00 and 20.00 pass through.
        /// </summary>
        [Theory]
        [InlineData("calculaPisCofins=sim\n", "312.33", "1441.50")]
        [InlineData("", "5.00", "20.00")]
        public void PisCofinsCalculadoSoPeloConfigurador(string configurador, string vPis, string vCofins)
        {
            Configurador(configurador);
            BeltaroEnviarLoteRpsEnvio envio = Lote(Rps("22", new DateTime(2026, 3, 10)));
            tcValoresDeclaracaoServico valores = Declaracao(envio).Servico.Valores;
            valores.ValorServicos = 48050.00m;
            valores.ValorPis = 5.00m;
            // The Specified flags mark both amounts as given.
            valores.ValorPisSpecified = true;
            valores.ValorCofins = 20.00m;
            valores.ValorCofinsSpecified = true;
            Declaracao(envio).Servico.CST = "06";

            XElement nfse = EnviarNfse(envio);

            Assert.Equal(vPis, Valor(nfse, "piscofins", "vPis"));
            Assert.Equal(vCofins, Valor(nfse, "piscofins", "vCofins"));
            Assert.Equal("0.65", Valor(nfse, "piscofins", "pAliqPis"));
            Assert.Equal("48050.00", Valor(nfse, "piscofins", "vBCPisCofins"));
            Assert.Equal("06", Valor(nfse, "piscofins", "CST"));
            Assert.Equal("1", Valor(nfse, "piscofins", "tpRetPisCofins"));
        }

        [Fact]
        public void TomadorEstrangeiroVaiComNifEEnderecoExterior()
        {
            // estProvExterior supplies the province, which is expected upper-cased as LISBOA.
            Configurador("estProvExterior=Lisboa\n");
            BeltaroEnviarLoteRpsEnvio envio = Lote(Rps("23", new DateTime(2026, 3, 10)));
            // UF EX with country 351 makes the tomador foreign: its CPF digits are expected as NIF
            // with no CPF element, and the city comes from the cidadeExterior field of the
            // complement for RPS 23.
            Declaracao(envio).Tomador.Endereco.Uf = "EX";
            Declaracao(envio).Tomador.Endereco.CodigoPais = 351;
            envio.ComplementoRps = new[] { Complemento("23", "cidadeExterior", "Sintra") };

            XElement nfse = EnviarNfse(envio);

            Assert.Equal("12345678909", Valor(nfse, "toma", "NIF"));
            Assert.Null(Valor(nfse, "toma", "CPF"));
            Assert.Equal("351", Valor(nfse, "toma", "end", "endExt", "cPais"));
            Assert.Equal("Sintra", Valor(nfse, "toma", "end", "endExt", "xCidade"));
            Assert.Equal("LISBOA", Valor(nfse, "toma", "end", "endExt", "xEstProvReg"));
            Assert.Equal("EXTERIOR", Valor(nfse, "toma", "end", "endExt", "cEndPost"));
        }

        /// <summary>
        /// Motive code 2 is expected padded to 02, and 7 is expected as 99.
        /// </summary>
        [Theory]
        [InlineData("2", "02")]
        [InlineData("7", "99")]
        public void SubstituicaoTomaChaveEMotivoDoComplementoRps(string codMotivoSubst, string cMotivo)
        {
            Configurador("motivoSubst=Valor do servico informado errado\n");
            string chave = "43149021212345678000199000000000012326011234567891";
            BeltaroEnviarLoteRpsEnvio envio = Lote(Rps("24", new DateTime(2026, 3, 10)));
            Declaracao(envio).Rps.RpsSubstituido = new tcIdentificacaoRps { Numero = "12", Serie = "A1", Tipo = 1 };
            // The complement for RPS 99 has no fields and matches no RPS in the batch; only the
            // one for 24 must supply the replaced key and the motive code.
            envio.ComplementoRps = new[] { Complemento("99"), Complemento("24", "chNFSubstituida", chave, "codMotivoSubst", codMotivoSubst) };

            XElement nfse = EnviarNfse(envio);

            Assert.Equal(chave, Valor(nfse, "subst", "chSubstda"));
            Assert.Equal(cMotivo, Valor(nfse, "subst", "cMotivo"));
            // The motive text comes from the configurador, upper-cased.
            Assert.Equal("VALOR DO SERVICO INFORMADO ERRADO", Valor(nfse, "subst", "xMotivo"));
        }

        [Fact]
        public void IntermediarioVaiNaDps()
        {
            BeltaroEnviarLoteRpsEnvio envio = Lote(Rps("25", new DateTime(2026, 3, 10)));
            Declaracao(envio).Intermediario = new tcDadosIntermediario
            {
                IdentificacaoIntermediario = new tcIdentificacaoPessoaEmpresa { CpfCnpj = new tcCpfCnpj { Item = "98765432000155", ItemElementName = ItemChoiceType.Cnpj }, InscricaoMunicipal = "77" },
                RazaoSocial = "Intermediario SA",
            };

            XElement nfse = EnviarNfse(envio);

            // The intermediary's CNPJ, municipal registration and name go into the DPS as given.
            Assert.Equal("98765432000155", Valor(nfse, "interm", "CNPJ"));
            Assert.Equal("77", Valor(nfse, "interm", "IM"));
            Assert.Equal("Intermediario SA", Valor(nfse, "interm", "xNome"));
        }

        [Fact]
        public void GruposIBSCBS()
        {
            BeltaroEnviarLoteRpsEnvio envio = Lote(Rps("26", new DateTime(2026, 3, 10)));
            // One tcDif is shared by the three groups, so each reduction rate is expected as its
            // pDif, 20.00.
            tcDif dif = new tcDif { pDif = 20m, vDif = 1.5m };
            envio.ComplementoServicos = new[] { new tcComplementoServico { Servico = new tcDadosServico { IBSCBS = new tcIBSCBSServico
            {
                cClassTrib = "000001",
                gIBSCBS = new tcGIBSCBSValores
                {
                    vBC = 950m,
                    gIBSUF = new tcGIBSUF { pIBSUF = 0.1m, vIBSUF = 0.95m, gDif = dif },
                    gIBSMun = new tcGIBSMun { pIBSMun = 0.05m, vIBSMun = 0.48m, gDif = dif },
                    gCBS = new tcGCBS { pCBS = 0.9m, vCBS = 8.55m, gDif = dif },
                },
            } } } };
            // The declaration-level group, giving destination, property, reimbursement documents
            // and totals as the integrator sends them.
            Declaracao(envio).IBSCBS = new tcIBSCBS
            {
                finNFSe = "0", indFinal = "1", cIndOp = "100301", tpOper = "1", indDest = "1",
                gRefNFSe = new tcGRefNFSe { refNFSe = new[] { "43149021212345678000199000000000012326011234567891" } },
                dest = new tcDest { Item = "39053344705", ItemElementName = ItemChoiceType.Cpf, xNome = "Destinatario",
                    end = new tcEnd { ItemElementName = tcEndChoice.tcEndExt, Item = new tcEndExt { cPais = "PT", cEndPost = "1000", xCidade = "Lisboa", xEstProvReg = "Lisboa" }, xLgr = "Rua C", nro = "5", xBairro = "Baixa" } },
                imovel = new tcImovel { inscImobFisc = "IMB-1" },
                valores = new tcValoresIBSCBS
                {
                    gReeRepRes = new tcGReeRepRes { documentos = new[] { new tcDocumentos
                    {
                        ItemElementName = tcDocumentosChoiceType.DFeNacional, Item = new tcDFeNacional { tipoChaveDFe = "1", chaveDFe = "4314902" },
                        fornec = new tcFornec { Item = "12345678909", ItemElementName = ItemChoiceType.Cpf, xNome = "Fornecedor" }, dtEmiDoc = "2026-03-01", dtCompDoc = "2026-03-01",
                        tpReeRepRes = "01", vlrReeRepRes = 12.5m,
                    } } },
                    trib = new tcTrib
                    {
                        gIBSCBS = new tcGIBSCBS { CST = "000", cClassTrib = "000001", gDif = new tcGDif { pDifUF = 10m, pDifMun = 5m, pDifCBS = 1m } },
                        total = new tcTotal { IBSCBSTot = new tcIBSCBSTot
                        {
                            vBCIBSCBS = 950m,
                            gIBS = new tcGIBSTot { vIBS = 1.43m, gIBSUF = new tcGIBSUF { vIBSUF = 0.95m }, gIBSMun = new tcGIBSMun { vIBSMun = 0.48m } },
                            gCBS = new tcGCBS { vCBS = 8.55m },
                        } },
                    },
                },
            };

            XElement nfse = EnviarNfse(envio);

            // The IBSCBS under infNFSe holds the note's totals and rates; the one under infDPS is
            // read separately below.
            XElement nota = nfse.Element(NFSE + "infNFSe").Element(NFSE + "IBSCBS");
            // Decimals are expected with two places: 950m as 950.00, 0.1m as 0.10 and 12.5m as
            // 12.50.
            Assert.Equal("950.00", Valor(nota, "totCIBS", "vTotNF"));
            Assert.Equal("1.43", Valor(nota, "gIBS", "vIBSTot"));
            Assert.Equal("0.95", Valor(nota, "gIBSUFTot", "vIBSUF"));
            Assert.Equal("8.55", Valor(nota, "totCIBS", "gCBS", "vCBS"));
            Assert.Equal("950.00", Valor(nota, "valores", "vBC"));
            Assert.Equal("0.10", Valor(nota, "uf", "pIBSUF"));
            Assert.Equal("20.00", Valor(nota, "uf", "pRedAliqUF"));
            Assert.Equal("20.00", Valor(nota, "mun", "pRedAliqMun"));
            Assert.Equal("20.00", Valor(nota, "fed", "pRedAliqCBS"));
            // The DPS copy of the group keeps the integrator's values, including the dest and
            // fornec choices.
            XElement dps = nfse.Descendants(NFSE + "infDPS").Single().Element(NFSE + "IBSCBS");
            Assert.Equal("1", Valor(dps, "indFinal"));
            Assert.Equal("1", Valor(dps, "tpOper"));
            Assert.Equal("1", Valor(dps, "indDest"));
            Assert.Equal("43149021212345678000199000000000012326011234567891", Valor(dps, "gRefNFSe", "refNFSe"));
            // ItemElementName Cpf writes the digits as CPF, so no CNPJ element may exist.
            Assert.Equal("39053344705", Valor(dps, "dest", "CPF"));
            Assert.Null(Valor(dps, "dest", "CNPJ"));
            Assert.Equal("Lisboa", Valor(dps, "dest", "end", "endExt", "xCidade"));
            Assert.Equal("IMB-1", Valor(dps, "imovel", "inscImobFisc"));
            Assert.Equal("1", Valor(dps, "documentos", "dFeNacional", "tipoChaveDFe"));
            Assert.Equal("12345678909", Valor(dps, "documentos", "fornec", "CPF"));
            Assert.Null(Valor(dps, "documentos", "fornec", "CNPJ"));
            Assert.Equal("01", Valor(dps, "documentos", "tpReeRepRes"));
            Assert.Equal("12.50", Valor(dps, "documentos", "vlrReeRepRes"));
            Assert.Equal("000", Valor(dps, "gIBSCBS", "CST"));
            Assert.Equal("10.00", Valor(dps, "gIBSCBS", "gDif", "pDifUF"));
        }
    }
}
