/*
 * Calls the GerarNfse SOAP operation with one XML string and returns its GerarNfseResult, handing
 * back the chave element through an out parameter.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// Client of the Digifred NFS-e web service, as wsdl.exe writes one: SOAP 1.1, document/literal wrapped.
namespace proxy_digifred_rtc
{
    [WebServiceBinding(Name = "NfseServiceSoapBinding", Namespace = "urn:digifred:nfse")]
    public partial class NfseService : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("urn:digifred:nfse/GerarNfse", RequestNamespace = "urn:digifred:nfse", ResponseNamespace = "urn:digifred:nfse", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("GerarNfseResult")]
        public string GerarNfse(string xml, out string chave)
        {
            object[] results = this.Invoke("GerarNfse", new object[] { xml });
            // Invoke puts the return value at index 0 and the out parameters after it in declared
            // order, so index 1 is chave.
            chave = ((string)(results[1]));
            return ((string)(results[0]));
        }
    }
}
