/*
 * Defines a Unity component with an empty body, so it adds no behaviour.
 */
using UnityEngine;
using TMPro;
using Random = UnityEngine.Random;
using static DG.Tweening.DOTweenModuleUnityVersion;
using DG.Tweening;

public class GameplayPlayer : MonoBehaviour
{
}
