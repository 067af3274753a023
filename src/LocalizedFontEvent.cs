using System;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

/// <summary>
/// A localized reference to a TextMeshPro font asset.
/// </summary>
[Serializable]
public class LocalizedFont : LocalizedAsset<TMP_FontAsset> { }

/// <summary>
/// Unity Event with a font asset value that is used for LocalizedFontEvent.
/// </summary>
[Serializable]
public class UpdateFontEvent : UnityEvent<TMP_FontAsset> { }

/// <summary>
/// This swaps a TMP font per locale through UpdateFontEvent.
/// </summary>
public class LocalizedFontEvent : LocalizedAssetEvent<TMP_FontAsset, LocalizedFont, UpdateFontEvent>
{
}
