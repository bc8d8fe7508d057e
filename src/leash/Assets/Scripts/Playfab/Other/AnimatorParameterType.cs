/*
 * Lists four Animator parameter kinds: bool, int, float and trigger.
 */
using UnityEngine;

public enum AnimatorParameterType
{
    tBool,
    tInt,
    tFloat,
    tTrigger
}
