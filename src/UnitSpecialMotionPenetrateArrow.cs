/*
 * A special motion that adds no behaviour to UnitSpecialMotionBase.
 */
using UnityEngine;

public class UnitSpecialMotionPenetrateArrow : UnitSpecialMotionBase
{	
}
