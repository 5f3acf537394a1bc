namespace Padronizando.Helpers;

/// <summary>
/// Estado de um MenuGroup PADRONIZANDO.
/// </summary>
public enum MenuGroupState
{
    /// <summary>Não há MenuGroup carregado.</summary>
    NotLoaded,

    /// <summary>MenuGroup carregado é o atual (válido).</summary>
    Ours,

    /// <summary>MenuGroup carregado é nosso, mas obsoleto.</summary>
    Stale,

    /// <summary>MenuGroup carregado não é reconhecido.</summary>
    Unknown,
}
