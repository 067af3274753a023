/*
 * Declares a MonoBehaviour subclass with no members, so attaching it runs nothing.
 */
using UnityEngine;
using TMPro;
using Random = UnityEngine.Random;
using static DG.Tweening.DOTweenModuleUnityVersion;
using DG.Tweening;
using UnityEngine.Rendering.Universal;

public class GameplaySeal : MonoBehaviour
{
}
