/*
 * Declares an empty Unity component with no fields, methods or Unity callbacks.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using DG.Tweening;
using static GameplayItemDataInfo;

public class GameplayHero : MonoBehaviour
{
}
