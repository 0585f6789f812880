/*
 * Maps the XML that the integrator sends into objects for XmlSerializer. Each Beltaro root class
 * wraps one ABRASF request, and the batch envelope adds lot, service and RPS complements beside
 * that request. Every type sits in the ABRASF namespace, and each public field becomes a child
 * element of the same name unless an attribute renames it, flattens it or ignores it. Where the
 * schema offers a choice of elements, a string or object Item is paired with an enum field:
 * XmlSerializer uses it to pick the element name on write and fills it from the name it reads.
 * Value-type fields are always written, zero included, except the two with a Specified flag, and
 * null reference fields are left out.
 */
using System;
using System.Xml.Serialization;

// ABRASF request types and the Beltaro envelopes in which the integrator hands them to the plug-in, in the style of
// xsd.exe /fields. Only the members the plug-in reads are here.
namespace nfsetipos
{
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class BeltaroEnviarLoteRpsEnvio
    {
        /// <summary>
        /// The ABRASF request itself, nested as a child element; the three complement fields below
        /// carry data that the integrator adds outside that request.
        /// </summary>
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        public tcComplementoLote ComplementoLote;
        /// <summary>
        /// XmlElement on an array drops the wrapper element: each item is written as its own
        /// ComplementoServicos sibling, and a null array writes none.
        /// </summary>
        [XmlElement("ComplementoServicos")]
        public tcComplementoServico[] ComplementoServicos;
        /// <summary>
        /// Flattened the same way, one ComplementoRps element per entry; nothing here ties the
        /// number of complements to the number of RPS in the batch.
        /// </summary>
        [XmlElement("ComplementoRps")]
        public tcComplementoRps[] ComplementoRps;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class BeltaroConsultarLoteRpsEnvio
    {
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class BeltaroConsultarNfseEnvio
    {
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;
        /// <summary>
        /// A plain string element; when null it is not written at all.
        /// </summary>
        public string Ambiente;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcComplementoLote
    {
        public string NomeMunicipioPrestador;
        /// <summary>
        /// Provider name, address and contact, which tcLoteRps itself does not carry.
        /// </summary>
        public tcDadosPrestador DadosPrestador;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosPrestador
    {
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcComplementoServico
    {
        /// <summary>
        /// Reuses tcDadosServico, the type of a declaration's Servico, so a complement can hold any
        /// of its fields; value fields left unset are still written as zeros.
        /// </summary>
        public tcDadosServico Servico;
    }

    // Per-RPS complement: the fields (Nome, Valor) that the integrator adds to one RPS of the batch.
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcComplementoRps
    {
        /// <summary>
        /// Same identification type as tcInfRps.IdentificacaoRps (Numero, Serie, Tipo), which lets
        /// a complement be matched to an RPS of the batch by those values.
        /// </summary>
        public tcIdentificacaoRps IdentificacaoRps;
        /// <summary>
        /// Repeated Campo elements with no wrapper, one per name/value pair.
        /// </summary>
        [XmlElement("Campo")]
        public tcCampo[] Campo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCampo
    {
        public string Nome;
        /// <summary>
        /// Name and value are both plain strings, so a value such as a 50-digit key keeps every
        /// digit.
        /// </summary>
        public string Valor;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcLoteRps
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// Always written, 0 included; nothing here checks it against the length of ListaRps, so a
        /// sender must keep the two in step.
        /// </summary>
        public int QuantidadeRps;
        /// <summary>
        /// ListaRps keeps its wrapper element and writes each declaration as an Rps child; with
        /// IsNullable false, a null entry is skipped rather than written as xsi:nil.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        /// <summary>
        /// The date data type writes only the calendar day: 10 March 2026 at 14:30 goes out as
        /// 2026-03-10, and the time is dropped.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPessoaEmpresa Prestador;
        public tcDadosTomador Tomador;
        public tcDadosIntermediario Intermediario;
        /// <summary>
        /// Coded values kept as small signed integers; with no Specified flag they are always
        /// written, so an unset field goes out as 0.
        /// </summary>
        public sbyte RegimeEspecialTributacao;
        public sbyte OptanteSimplesNacional;
        /// <summary>
        /// Tax-reform group of the declaration; left out of the XML when null.
        /// </summary>
        public tcIBSCBS IBSCBS;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao;
        /// <summary>
        /// Identifies the RPS that this one replaces; null means no replacement and no element.
        /// </summary>
        public tcIdentificacaoRps RpsSubstituido;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        /// <summary>
        /// Kept as text, so leading zeros, as in 010701, survive.
        /// </summary>
        public string ItemListaServico;
        public string CodigoNbs;
        public string Discriminacao;
        /// <summary>
        /// Integer municipality code; 0 when not set, and still written.
        /// </summary>
        public int CodigoMunicipio;
        public sbyte ExigibilidadeISS;
        public string CST;
        /// <summary>
        /// Service-level IBS/CBS rates, a different type from the declaration's tcIBSCBS group.
        /// </summary>
        public tcIBSCBSServico IBSCBS;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// Amounts are decimals written in invariant form with the scale they hold: 1000.00m goes
        /// out as 1000.00, and 1000m as 1000.
        /// </summary>
        public decimal ValorServicos;
        public decimal ValorPis;
        /// <summary>
        /// XmlSerializer's Specified pattern: ValorPis is written only when this flag is true, and
        /// on reading the flag is set when the element is present; XmlIgnore keeps the flag itself
        /// out of the XML.
        /// </summary>
        [XmlIgnore()]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        /// <summary>
        /// The same pattern for ValorCofins; the other amounts have no such flag and always appear.
        /// </summary>
        [XmlIgnore()]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        public decimal ValorIr;
        public decimal ValorCsll;
        public decimal OutrasRetencoes;
        public decimal ValorIss;
        public decimal Aliquota;
        public decimal DescontoIncondicionado;
        public decimal DescontoCondicionado;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoPessoaEmpresa
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCpfCnpj
    {
        /// <summary>
        /// The two attributes let one string field be written as either Cpf or Cnpj;
        /// XmlChoiceIdentifier names the field that decides which.
        /// </summary>
        [XmlElement("Cpf", typeof(string))]
        [XmlElement("Cnpj", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        /// <summary>
        /// Picks the element name on write and receives it on read: Item 12345678000199 with Cnpj
        /// gives &lt;Cnpj&gt;12345678000199&lt;/Cnpj&gt;. Cpf is the enum's first member, so a
        /// field left unset writes Cpf.
        /// </summary>
        [XmlIgnore()]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// Member names must equal the element names Cpf and Cnpj, since no XmlEnum renames them;
    /// IncludeInSchema false keeps the enum out of a generated schema.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemChoiceType { Cpf, Cnpj }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosTomador
    {
        public tcIdentificacaoPessoaEmpresa IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosIntermediario
    {
        public tcIdentificacaoPessoaEmpresa IdentificacaoIntermediario;
        public string RazaoSocial;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        public string Uf;
        public string Cep;
        public int CodigoPais;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcContato
    {
        public string Telefone;
        public string Email;
    }

    // IBS/CBS group of the declaration (tax reform).
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIBSCBS
    {
        public string finNFSe;
        public string indFinal;
        public string cIndOp;
        public string tpOper;
        public tcGRefNFSe gRefNFSe;
        public string tpEnteGov;
        public string indDest;
        public tcDest dest;
        public tcImovel imovel;
        public tcValoresIBSCBS valores;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGRefNFSe
    {
        [XmlElement("refNFSe")]
        public string[] refNFSe;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDest : tcCpfCnpj
    {
        /// <summary>
        /// Base-class fields are serialized first, so the inherited Cpf or Cnpj element comes
        /// before xNome, end, fone and email.
        /// </summary>
        public string xNome;
        public tcEnd end;
        public string fone;
        public string email;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcEnd
    {
        /// <summary>
        /// Holds either a national or a foreign address object; its runtime type must be tcEndNac
        /// or tcEndExt.
        /// </summary>
        [XmlElement("endNac", typeof(tcEndNac))]
        [XmlElement("endExt", typeof(tcEndExt))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;
        /// <summary>
        /// Must agree with Item's type, endNac for a tcEndNac and endExt for a tcEndExt;
        /// XmlSerializer refuses to write a mismatched pair.
        /// </summary>
        [XmlIgnore()]
        public tcEndChoice ItemElementName;
        /// <summary>
        /// The street fields follow the choice element and apply to either kind of address.
        /// </summary>
        public string xLgr;
        public string nro;
        public string xCpl;
        public string xBairro;
    }

    /// <summary>
    /// XmlEnum maps member names that differ from the element names; tcEndNac, the first member, is
    /// the default value.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum tcEndChoice { [XmlEnum("endNac")] tcEndNac, [XmlEnum("endExt")] tcEndExt }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcEndNac
    {
        public string cMun;
        public string CEP;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcEndExt
    {
        public string cPais;
        public string cEndPost;
        public string xCidade;
        public string xEstProvReg;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcImovel
    {
        public string inscImobFisc;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcValoresIBSCBS
    {
        public tcGReeRepRes gReeRepRes;
        public tcTrib trib;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGReeRepRes
    {
        [XmlElement("documentos")]
        public tcDocumentos[] documentos;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDocumentos
    {
        /// <summary>
        /// A three-way choice resolved by ItemElementName as in tcEnd, here among the dFeNacional,
        /// docFiscalOutro and docOutro shapes.
        /// </summary>
        [XmlElement("dFeNacional", typeof(tcDFeNacional))]
        [XmlElement("docFiscalOutro", typeof(tcDocFiscalOutro))]
        [XmlElement("docOutro", typeof(tcDocOutro))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;
        [XmlIgnore()]
        public tcDocumentosChoiceType ItemElementName;
        public tcFornec fornec;
        /// <summary>
        /// These dates are plain strings passed as given, unlike the DateTime date fields of
        /// tcInfDeclaracaoPrestacaoServico.
        /// </summary>
        public string dtEmiDoc;
        public string dtCompDoc;
        public string tpReeRepRes;
        public string xTpReeRepRes;
        /// <summary>
        /// Written with the scale it holds: 12.5m goes out as 12.5.
        /// </summary>
        public decimal vlrReeRepRes;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum tcDocumentosChoiceType
    {
        /// <summary>
        /// DFeNacional, the first member, is the default, so a tcDocumentos left without
        /// ItemElementName expects a tcDFeNacional Item.
        /// </summary>
        [XmlEnum("dFeNacional")] DFeNacional, [XmlEnum("docFiscalOutro")] DocFiscalOutro, [XmlEnum("docOutro")] DocOutro,
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDFeNacional
    {
        public string tipoChaveDFe;
        public string xTipoChaveDFe;
        public string chaveDFe;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDocFiscalOutro
    {
        public string cMunDocFiscal;
        public string nDocFiscal;
        public string xDocFiscal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDocOutro
    {
        public string nDoc;
        public string xDoc;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcFornec : tcCpfCnpj
    {
        /// <summary>
        /// Inherits the Cpf/Cnpj choice, which is written ahead of xNome.
        /// </summary>
        public string xNome;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcTrib
    {
        public tcGIBSCBS gIBSCBS;
        public tcGCompraGov gCompraGov;
        public tcTotal total;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGIBSCBS
    {
        public string CST;
        public string cClassTrib;
        public string cCredPres;
        public tcGTribRegular gTribRegular;
        public tcGDif gDif;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGTribRegular
    {
        public string CSTReg;
        public string cClassTribReg;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGDif
    {
        /// <summary>
        /// Three percentages, always written and zero when unset.
        /// </summary>
        public decimal pDifUF;
        public decimal pDifMun;
        public decimal pDifCBS;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGCompraGov
    {
        public string tpEnteGov;
        /// <summary>
        /// Kept as text, unlike the decimal rates elsewhere.
        /// </summary>
        public string pRedutor;
        public string tpOperGov;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcTotal
    {
        public tcIBSCBSTot IBSCBSTot;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIBSCBSTot
    {
        public decimal vBCIBSCBS;
        public tcGIBSTot gIBS;
        public tcGCBS gCBS;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGIBSTot
    {
        public tcGIBSUF gIBSUF;
        public tcGIBSMun gIBSMun;
        /// <summary>
        /// vIBS is carried as the sender gives it; nothing here adds vIBSUF and vIBSMun together.
        /// </summary>
        public decimal vIBS;
    }

    // IBS/CBS rates of a service, given by the integrator in ComplementoServicos.
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIBSCBSServico
    {
        public string cClassTrib;
        public tcGIBSCBSValores gIBSCBS;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGIBSCBSValores
    {
        public decimal vBC;
        /// <summary>
        /// tcGIBSUF, tcGIBSMun and tcGCBS are shared with the totals in tcIBSCBSTot, so the fields
        /// that one use leaves unset are still written as 0.
        /// </summary>
        public tcGIBSUF gIBSUF;
        public tcGIBSMun gIBSMun;
        public tcGCBS gCBS;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGIBSUF
    {
        public decimal pIBSUF;
        /// <summary>
        /// gDif holds a percentage and an amount, while the vDif beside it is a separate amount of
        /// the group.
        /// </summary>
        public tcDif gDif;
        public decimal vDif;
        public decimal vDevTrib;
        public decimal vIBSUF;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGIBSMun
    {
        public decimal pIBSMun;
        public tcDif gDif;
        public decimal vDif;
        public decimal vIBSMun;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcGCBS
    {
        public decimal pCBS;
        public tcDif gDif;
        public decimal vDif;
        public decimal vCBS;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDif
    {
        public decimal pDif;
        public decimal vDif;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPessoaEmpresa Prestador;
        /// <summary>
        /// The protocol is a plain string, with no format check here.
        /// </summary>
        public string Protocolo;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPessoaEmpresa Prestador;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPessoaEmpresa Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarNfseFaixaEnvioFaixa
    {
        /// <summary>
        /// A string, so the length and leading zeros of the number are kept as sent.
        /// </summary>
        public string NumeroNfseFinal;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
    }
}
