/*
 * One plan as read from the licence server's JSON answer, where DataContractJsonSerializer fills
 * LicenseResult.Planos with these; each DataMember name is the JSON field the property takes.
 */
using System.Runtime.Serialization;

namespace Padronizando.License;

/// <summary>
/// A subscription plan offered in the licence dialog.
/// </summary>
[DataContract]
public class PlanoInfo
{
    [DataMember(Name = "nome")]
    public string Nome { get; set; }

    [DataMember(Name = "preco")]
    public string Preco { get; set; }

    [DataMember(Name = "periodo")]
    public string Periodo { get; set; }

    [DataMember(Name = "descricao")]
    public string Descricao { get; set; }

    [DataMember(Name = "url")]
    public string Url { get; set; }

    [DataMember(Name = "destaque")]
    public bool Destaque { get; set; }
}
