/*
 * Defines an empty Unity component that has no state and no callbacks.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class GameplayTeam : MonoBehaviour
{
}
