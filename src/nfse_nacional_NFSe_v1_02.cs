/*
 * Maps the NFSe document onto plain classes for XmlSerializer, each tagged with the same namespace
 * so that its elements are read and written there. TCNFSe is the root, and its infNFSe holds the
 * issuing data, the emitter, computed values, IBS/CBS totals and the embedded DPS. The DPS's
 * TCInfDPS in turn nests the provider, taker, service, values and IBS/CBS groups. Field nesting
 * mirrors element nesting, and field order is element order on output. Alternatives use three
 * patterns: a string Item whose tag comes from an XmlIgnore enum, an object Item whose runtime
 * type picks the tag, and bool Specified flags that decide whether an optional value-type element
 * is written.
 */
using System.Xml.Serialization;

// Classes of the national NFS-e layout (NFSe with its DPS), in the style of xsd.exe /fields: public fields in
// schema order, enum codes of the national schema as ItemN members. Only the members the plug-in uses are here.
namespace nfse_nacional_NFSe_v1_02
{
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot("NFSe", Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public partial class TCNFSe
    {
        /// <summary>
        /// Null leaves infNFSe out when serializing, and a document without that element
        /// deserializes with this field null.
        /// </summary>
        public TCInfNFSe infNFSe;
        /// <summary>
        /// Written as the versao attribute of the NFSe root element, not as a child element.
        /// </summary>
        [XmlAttribute()]
        public string versao;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfNFSe
    {
        /// <summary>
        /// Text fields keep whatever the XML holds, with no length or pattern check on reading or
        /// on writing.
        /// </summary>
        public string xLocEmi;
        public string xLocPrestacao;
        public string nNFSe;
        public string cLocIncid;
        public string xLocIncid;
        public string xTribNac;
        public string verAplic;
        public TSAmbGeradorNFSe ambGer;
        public TSTipoEmissao tpEmis;
        /// <summary>
        /// Only four status codes are declared, so deserializing any other cStat text throws
        /// InvalidOperationException. Left unset, the field serializes as its first member,
        /// Item100, written "100".
        /// </summary>
        public TStat cStat;
        /// <summary>
        /// Date-times stay strings, so no time-zone or format conversion happens and the text
        /// round-trips exactly.
        /// </summary>
        public string dhProc;
        public string nDFSe;
        public TCEmitente emit;
        public TCValoresNFSe valores;
        public TCRTCIBSCBS IBSCBS;
        /// <summary>
        /// The embedded DPS is read into TCDPS and its nested classes below; null omits it.
        /// </summary>
        public TCDPS DPS;
        /// <summary>
        /// This Id is an attribute of infNFSe, separate from the Id attribute on TCInfDPS.
        /// </summary>
        [XmlAttribute()]
        public string Id;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCEmitente
    {
        /// <summary>
        /// Both alternatives are strings, so the type cannot choose the tag. XmlChoiceIdentifier
        /// makes the serializer write Item under the name held in ItemElementName, and on reading
        /// it sets ItemElementName from the tag it finds. For example, Item "12345678000195" with
        /// ItemElementName CPF gives &lt;CPF&gt;12345678000195&lt;/CPF&gt;.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        /// <summary>
        /// XmlIgnore keeps the selector out of the XML. Left unset it is CNPJ, the member with
        /// value 0, so an issuer identified by CPF must have it set before serializing.
        /// </summary>
        [XmlIgnore()]
        public ItemChoiceType ItemElementName;
        public string IM;
        public string xNome;
        public TCEnderecoEmitente enderNac;
        public string fone;
        public string email;
    }

    /// <summary>
    /// Member names must match the XmlElement names on Item exactly. IncludeInSchema false keeps
    /// the enum out of generated schemas, because it serves only as a selector.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse", IncludeInSchema = false)]
    public enum ItemChoiceType { CNPJ, CPF }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCEnderecoEmitente
    {
        public string xLgr;
        public string nro;
        public string xBairro;
        public string cMun;
        /// <summary>
        /// A plain enum with no XmlEnum, so the member name is the XML text: SP writes
        /// &lt;UF&gt;SP&lt;/UF&gt;. An abbreviation not in TSUF makes deserialization throw.
        /// </summary>
        public TSUF UF;
        public string CEP;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCValoresNFSe
    {
        /// <summary>
        /// Amounts are strings, and the serializer writes the text as given. Formatting, decimal
        /// places and the decimal separator are therefore up to whoever fills the field.
        /// </summary>
        public string vBC;
        public string pAliqAplic;
        public string vISSQN;
        public string vLiq;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCIBSCBS
    {
        public string cLocalidadeIncid;
        public string xLocalidadeIncid;
        /// <summary>
        /// Rate groups for each level sit under valores, and value totals sit under totCIBS.
        /// </summary>
        public TCRTCValoresIBSCBS valores;
        public TCRTCTotalCIBS totCIBS;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCValoresIBSCBS
    {
        public string vBC;
        public TCRTCValoresIBSCBSUF uf;
        public TCRTCValoresIBSCBSMun mun;
        public TCRTCValoresIBSCBSFed fed;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCValoresIBSCBSUF
    {
        /// <summary>
        /// The three rate fields of each level are independent strings; none is derived from
        /// another here.
        /// </summary>
        public string pIBSUF;
        public string pRedAliqUF;
        public string pAliqEfetUF;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCValoresIBSCBSMun
    {
        public string pIBSMun;
        public string pRedAliqMun;
        public string pAliqEfetMun;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCValoresIBSCBSFed
    {
        public string pCBS;
        public string pRedAliqCBS;
        public string pAliqEfetCBS;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCTotalCIBS
    {
        /// <summary>
        /// vTotNF and the IBS and CBS subtotals are independent strings, and nothing here computes
        /// one from the others, so their consistency rests on whoever fills them.
        /// </summary>
        public string vTotNF;
        public TCRTCTotalIBS gIBS;
        public TCRTCTotalCBS gCBS;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCTotalIBS
    {
        public string vIBSTot;
        public TCRTCTotalIBSUF gIBSUFTot;
        public TCRTCTotalIBSMun gIBSMunTot;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCTotalIBSUF
    {
        public string vDifUF;
        public string vIBSUF;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCTotalIBSMun
    {
        public string vDifMun;
        public string vIBSMun;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCTotalCBS
    {
        public string vDifCBS;
        public string vCBS;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCDPS
    {
        /// <summary>
        /// Null omits infDPS; versao is written as an attribute of the DPS element.
        /// </summary>
        public TCInfDPS infDPS;
        [XmlAttribute()]
        public string versao;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfDPS
    {
        /// <summary>
        /// Enum fields without a matching Specified flag are always written. Left unset, tpAmb
        /// serializes as Item1, written "1".
        /// </summary>
        public TSTipoAmbiente tpAmb;
        public string dhEmi;
        public string verAplic;
        public string serie;
        public string nDPS;
        public string dCompet;
        /// <summary>
        /// Always written, like tpAmb; unset gives "1".
        /// </summary>
        public TSEmitenteDPS tpEmit;
        public string cLocEmi;
        /// <summary>
        /// An optional group that null leaves out. When it is present, its cMotivo is always
        /// written, as "01" if unset.
        /// </summary>
        public TCSubstituicao subst;
        public TCInfoPrestador prest;
        public TCInfoPessoa toma;
        public TCInfoPessoa interm;
        public TCServ serv;
        public TCInfoValores valores;
        public TCRTCInfoIBSCBS IBSCBS;
        [XmlAttribute()]
        public string Id;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCSubstituicao
    {
        public string chSubstda;
        public TSCodJustSubst cMotivo;
        public string xMotivo;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfoPrestador
    {
        /// <summary>
        /// The same CNPJ/CPF choice as TCEmitente, but tied to ItemChoiceType1, a distinct type. A
        /// selector taken from an emitter therefore has to be cast or mapped by name.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore()]
        public ItemChoiceType1 ItemElementName;
        public string CAEPF;
        public string IM;
        public string xNome;
        public TCEndereco end;
        public string fone;
        public string email;
        public TCRegTrib regTrib;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse", IncludeInSchema = false)]
    public enum ItemChoiceType1 { CNPJ, CPF }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRegTrib
    {
        /// <summary>
        /// opSimpNac and regEspTrib are always written, as "1" and "0" when unset; regApTribSN is
        /// written only when regApTribSNSpecified is true.
        /// </summary>
        public TSOpSimpNac opSimpNac;
        public TSRegimeApuracaoSimpNac regApTribSN;
        /// <summary>
        /// Set it to true to emit regApTribSN. On reading, the serializer sets it when the element
        /// is present, so false after reading means the element was absent.
        /// </summary>
        [XmlIgnore()]
        public bool regApTribSNSpecified;
        public TSRegEspTrib regEspTrib;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfoPessoa
    {
        /// <summary>
        /// A three-way choice. ItemChoiceType2 is shared with TCRTCInfoDest and
        /// TCRTCListaDocFornec, so one selector value can be copied between them directly.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlElement("NIF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore()]
        public ItemChoiceType2 ItemElementName;
        public string CAEPF;
        public string IM;
        public string xNome;
        public TCEndereco end;
        public string fone;
        public string email;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse", IncludeInSchema = false)]
    public enum ItemChoiceType2 { CNPJ, CPF, NIF }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCEndereco
    {
        /// <summary>
        /// Here the runtime type picks the tag: a TCEnderNac writes endNac, a TCEnderExt writes
        /// endExt, and null writes neither. Any other type makes Serialize throw. Readers must test
        /// the type of Item to learn which form was present.
        /// </summary>
        [XmlElement("endNac", typeof(TCEnderNac))]
        [XmlElement("endExt", typeof(TCEnderExt))]
        public object Item;
        public string xLgr;
        public string nro;
        public string xCpl;
        public string xBairro;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCEnderNac
    {
        public string cMun;
        public string CEP;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCEnderExt
    {
        public string cPais;
        public string cEndPost;
        public string xCidade;
        public string xEstProvReg;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCServ
    {
        /// <summary>
        /// Groups left null are omitted. A non-null instance of one of the memberless classes below
        /// is written as an empty element.
        /// </summary>
        public TCLocPrest locPrest;
        public TCCServ cServ;
        public TCComExterior comExt;
        public TCLocacaoSublocacao lsadppu;
        public TCInfoObra obra;
        public TCAtvEvento atvEvento;
        public TCExploracaoRodoviaria explRod;
        public TCInfoCompl infoCompl;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCLocPrest
    {
        public string cLocPrestacao;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCCServ
    {
        public string cTribNac;
        public string xDescServ;
        public string cNBS;
        public string cIntContrib;
    }

    // Groups the plug-in never fills: they stay without members.
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCComExterior { }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCLocacaoSublocacao { }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfoObra { }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCAtvEvento { }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCExploracaoRodoviaria { }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfoCompl { }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfoDedRed { }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCBeneficioMunicipal { }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfoValores
    {
        public TCVServPrest vServPrest;
        public TCVDescCondIncond vDescCondIncond;
        /// <summary>
        /// TCInfoDedRed has no members, so vDedRed can only be null, which omits it, or an empty
        /// &lt;vDedRed/&gt;.
        /// </summary>
        public TCInfoDedRed vDedRed;
        public TCInfoTributacao trib;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCVServPrest
    {
        public string vReceb;
        public string vServ;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCVDescCondIncond
    {
        public string vDescIncond;
        public string vDescCond;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfoTributacao
    {
        public TCTribMunicipal tribMun;
        public TCTribFederal tribFed;
        public TCTribTotal totTrib;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCTribMunicipal
    {
        /// <summary>
        /// tribISSQN and tpRetISSQN are always written, as "1" if unset; tpImunidade is written
        /// only when tpImunidadeSpecified is true.
        /// </summary>
        public TSTribISSQN tribISSQN;
        public TSTipoImunidadeISSQN tpImunidade;
        [XmlIgnore()]
        public bool tpImunidadeSpecified;
        /// <summary>
        /// Null omits exigSusp. BM, having no members, is either omitted or written empty.
        /// </summary>
        public TCExigSuspensa exigSusp;
        public TCBeneficioMunicipal BM;
        public TSTipoRetISSQN tpRetISSQN;
        public string pAliq;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCExigSuspensa
    {
        public TSOpExigSuspensa tpSusp;
        public string nProcesso;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCTribFederal
    {
        public TCTribOutrosPisCofins piscofins;
        public string vRetIRRF;
        public string vRetCSLL;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCTribOutrosPisCofins
    {
        /// <summary>
        /// CST is always written, as "00" if unset, while tpRetPisCofins depends on
        /// tpRetPisCofinsSpecified.
        /// </summary>
        public TSTipoCST CST;
        public string vBCPisCofins;
        public string pAliqPis;
        public string pAliqCofins;
        public string vPis;
        public string vCofins;
        public TSTipoRetPISCofins tpRetPisCofins;
        [XmlIgnore()]
        public bool tpRetPisCofinsSpecified;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCTribTotal
    {
        /// <summary>
        /// An object choice decided by type. A TCTribTotalMonet writes vTotTrib with its three
        /// amounts, and the boxed enum TSTipoIndTotTrib.Item0 writes
        /// &lt;indTotTrib&gt;0&lt;/indTotTrib&gt;.
        /// </summary>
        [XmlElement("vTotTrib", typeof(TCTribTotalMonet))]
        [XmlElement("indTotTrib", typeof(TSTipoIndTotTrib))]
        public object Item;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCTribTotalMonet
    {
        public string vTotTribFed;
        public string vTotTribEst;
        public string vTotTribMun;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCInfoIBSCBS
    {
        /// <summary>
        /// TSRTCFinNFSe has one member, so finNFSe always writes "0". indFinal and indDest are
        /// always written too, as "0" if unset.
        /// </summary>
        public TSRTCFinNFSe finNFSe;
        public TSRTCIndFinal indFinal;
        public string cIndOp;
        public TSRTCTpOper tpOper;
        /// <summary>
        /// tpOper and tpEnteGov appear only when their Specified flags are true.
        /// </summary>
        [XmlIgnore()]
        public bool tpOperSpecified;
        /// <summary>
        /// Items are written as &lt;gRefNFSe&gt;&lt;refNFSe&gt;…&lt;/refNFSe&gt;&lt;/gRefNFSe&gt;.
        /// A null array omits the wrapper, and an empty array writes an empty gRefNFSe.
        /// </summary>
        [XmlArrayItem("refNFSe", IsNullable = false)]
        public string[] gRefNFSe;
        public TSRTCTpEnteGov tpEnteGov;
        [XmlIgnore()]
        public bool tpEnteGovSpecified;
        public TSRTCIndDest indDest;
        public TCRTCInfoDest dest;
        public TCRTCInfoImovel imovel;
        public TCRTCInfoValoresIBSCBS valores;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCInfoDest
    {
        /// <summary>
        /// The same three-way choice as TCInfoPessoa, sharing ItemChoiceType2.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlElement("NIF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore()]
        public ItemChoiceType2 ItemElementName;
        public string xNome;
        public TCEndereco end;
        public string fone;
        public string email;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCInfoImovel
    {
        public string inscImobFisc;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCInfoValoresIBSCBS
    {
        /// <summary>
        /// Each TCRTCListaDoc goes inside its own documentos element under the gReeRepRes wrapper;
        /// null omits the wrapper.
        /// </summary>
        [XmlArrayItem("documentos", IsNullable = false)]
        public TCRTCListaDoc[] gReeRepRes;
        public TCRTCInfoTributosIBSCBS trib;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCListaDoc
    {
        /// <summary>
        /// The tag is chosen by runtime type among dFeNacional, docFiscalOutro and docOutro, as
        /// with TCEndereco.Item.
        /// </summary>
        [XmlElement("dFeNacional", typeof(TCRTCListaDocDFe))]
        [XmlElement("docFiscalOutro", typeof(TCRTCListaDocFiscalOutro))]
        [XmlElement("docOutro", typeof(TCRTCListaDocOutro))]
        public object Item;
        public TCRTCListaDocFornec fornec;
        public string dtEmiDoc;
        public string dtCompDoc;
        /// <summary>
        /// Always written, as "01" if unset.
        /// </summary>
        public TSRTCTpReeRepRes tpReeRepRes;
        public string xTpReeRepRes;
        public string vlrReeRepRes;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCListaDocDFe
    {
        /// <summary>
        /// Always written, as "1" if unset.
        /// </summary>
        public TSRTCTipoChaveDFe tipoChaveDFe;
        public string xTipoChaveDFe;
        public string chaveDFe;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCListaDocFiscalOutro
    {
        public string cMunDocFiscal;
        public string nDocFiscal;
        public string xDocFiscal;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCListaDocOutro
    {
        public string nDoc;
        public string xDoc;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCListaDocFornec
    {
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlElement("NIF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore()]
        public ItemChoiceType2 ItemElementName;
        public string xNome;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCInfoTributosIBSCBS
    {
        public TCRTCInfoTributosSitClas gIBSCBS;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCInfoTributosSitClas
    {
        /// <summary>
        /// CST and cClassTrib here are plain strings, unlike the TSTipoCST enum used for
        /// PIS/COFINS, so any text is accepted and written unchecked.
        /// </summary>
        public string CST;
        public string cClassTrib;
        public string cCredPres;
        public TCRTCInfoTributosTribRegular gTribRegular;
        public TCRTCInfoTributosDif gDif;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCInfoTributosTribRegular
    {
        public string CSTReg;
        public string cClassTribReg;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCRTCInfoTributosDif
    {
        public string pDifUF;
        public string pDifMun;
        public string pDifCBS;
    }

    /// <summary>
    /// The event classes declare their own TSTipoAmbiente with the same codes. Because they are
    /// distinct C# types, values move between them only by cast or by mapping.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoAmbiente { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSAmbGeradorNFSe { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoEmissao { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }

    /// <summary>
    /// Member names put Item before the code because a C# identifier cannot start with a digit;
    /// XmlEnum holds the text actually read and written.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TStat { [XmlEnum("100")] Item100, [XmlEnum("102")] Item102, [XmlEnum("103")] Item103, [XmlEnum("107")] Item107 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSEmitenteDPS { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSCodJustSubst
    {
        [XmlEnum("01")] Item01, [XmlEnum("02")] Item02, [XmlEnum("03")] Item03, [XmlEnum("04")] Item04,
        [XmlEnum("05")] Item05, [XmlEnum("99")] Item99,
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSUF
    {
        AC, AL, AM, AP, BA, CE, DF, ES, GO, MA, MG, MS, MT, PA, PB, PE, PI, PR, RJ, RN, RO, RR, RS, SC, SE, SP, TO,
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSOpSimpNac { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRegimeApuracaoSimpNac { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRegEspTrib
    {
        /// <summary>
        /// The codes are not contiguous, so text that is not listed, such as "7", throws on
        /// deserialization.
        /// </summary>
        [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4,
        [XmlEnum("5")] Item5, [XmlEnum("6")] Item6, [XmlEnum("9")] Item9,
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTribISSQN { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoImunidadeISSQN
    {
        [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4,
        [XmlEnum("5")] Item5,
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSOpExigSuspensa { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoRetISSQN { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }

    /// <summary>
    /// Only the listed codes round-trip. Item00, the default, writes "00".
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoCST
    {
        [XmlEnum("00")] Item00, [XmlEnum("01")] Item01, [XmlEnum("02")] Item02, [XmlEnum("03")] Item03,
        [XmlEnum("04")] Item04, [XmlEnum("05")] Item05, [XmlEnum("06")] Item06, [XmlEnum("07")] Item07,
        [XmlEnum("08")] Item08, [XmlEnum("09")] Item09, [XmlEnum("49")] Item49, [XmlEnum("50")] Item50,
        [XmlEnum("51")] Item51, [XmlEnum("52")] Item52, [XmlEnum("53")] Item53, [XmlEnum("54")] Item54,
        [XmlEnum("55")] Item55, [XmlEnum("56")] Item56, [XmlEnum("60")] Item60, [XmlEnum("61")] Item61,
        [XmlEnum("62")] Item62, [XmlEnum("63")] Item63, [XmlEnum("64")] Item64, [XmlEnum("65")] Item65,
        [XmlEnum("66")] Item66, [XmlEnum("67")] Item67, [XmlEnum("70")] Item70, [XmlEnum("71")] Item71,
        [XmlEnum("72")] Item72, [XmlEnum("73")] Item73, [XmlEnum("74")] Item74, [XmlEnum("75")] Item75,
        [XmlEnum("98")] Item98, [XmlEnum("99")] Item99,
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoRetPISCofins
    {
        [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4,
        [XmlEnum("5")] Item5, [XmlEnum("6")] Item6, [XmlEnum("7")] Item7, [XmlEnum("8")] Item8, [XmlEnum("9")] Item9,
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoIndTotTrib { [XmlEnum("0")] Item0 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCFinNFSe { [XmlEnum("0")] Item0 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCIndFinal { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCTpOper { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4, [XmlEnum("5")] Item5 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCTpEnteGov { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCIndDest { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCTpReeRepRes
    {
        [XmlEnum("01")] Item01, [XmlEnum("02")] Item02, [XmlEnum("03")] Item03, [XmlEnum("04")] Item04,
        [XmlEnum("99")] Item99,
    }

    /// <summary>
    /// Only these four codes are accepted; any other text fails to deserialize.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCTipoChaveDFe { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("9")] Item9 }
}
