/*
 * Maps the national cancellation event onto XmlSerializer classes. The TCEvento root holds
 * infEvento, whose pedRegEvento wraps infPedReg, the request itself, with its author, NFS-e key
 * and e101101 body. The choice and enum patterns follow the NFSe classes, except that the author
 * selector needs XmlEnum to match its prefixed tags.
 */
using System.Xml.Serialization;

// Classes of the national NFS-e event layout (evento with its pedRegEvento), in the style of xsd.exe /fields.
// Only the cancellation event (e101101) that the plug-in builds is here.
namespace nfse_nacional_eventos_v1_02
{
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot("evento", Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public partial class TCEvento
    {
        public TCInfEvento infEvento;
        [XmlAttribute()]
        public string versao;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfEvento
    {
        public string verAplic;
        public TSAmbGeradorEvt ambGer;
        public string nSeqEvento;
        public string dhProc;
        public string nDFe;
        public TCPedRegEvt pedRegEvento;
        [XmlAttribute()]
        public string Id;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCPedRegEvt
    {
        public TCInfPedReg infPedReg;
        [XmlAttribute()]
        public string versao;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TCInfPedReg
    {
        public TSTipoAmbiente tpAmb;
        public string verAplic;
        public string dhEvento;
        /// <summary>
        /// Written as CNPJAutor or CPFAutor according to ItemElementName; left unset it is
        /// CNPJAutor.
        /// </summary>
        [XmlElement("CNPJAutor", typeof(string))]
        [XmlElement("CPFAutor", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore()]
        public ItemChoiceType ItemElementName;
        public string chNFSe;
        public string nPedRegEvento;
        /// <summary>
        /// TE101101 is the only type declared, so Item1 writes e101101, or nothing when null; any
        /// other type throws on serialize.
        /// </summary>
        [XmlElement("e101101", typeof(TE101101))]
        public object Item1;
        [XmlAttribute()]
        public string Id;
    }

    /// <summary>
    /// XmlEnum maps CNPJ and CPF to CNPJAutor and CPFAutor, so the selector's values match the tag
    /// names declared on Item.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse", IncludeInSchema = false)]
    public enum ItemChoiceType { [XmlEnum("CNPJAutor")] CNPJ, [XmlEnum("CPFAutor")] CPF }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public partial class TE101101
    {
        /// <summary>
        /// A single-member enum, so xDesc always writes the fixed text "Cancelamento de NFS-e".
        /// </summary>
        public TE101101XDesc xDesc;
        public TSCodJustCanc cMotivo;
        public string xMotivo;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TE101101XDesc { [XmlEnum("Cancelamento de NFS-e")] CancelamentodeNFSe }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSAmbGeradorEvt { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoAmbiente { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }

    /// <summary>
    /// Only 1, 2 and 9 are accepted; unset gives "1".
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSCodJustCanc { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("9")] Item9 }
}
