/// <summary>
/// Animation events that EventReceiverUnit passes on to the unit two parents up.
/// </summary>
public interface IEventBase
{
	void EventBaseIdeEnd();
	void EventBaseColliderAtkEnable(int _atk_collisions_index, int _atk_counter, bool _is_none_effect = false);
	void EventBasePlayEffect(int _effect_no);
	void EventBasePlayEffect(string _effect_object, int _effect_no, int _flag);
	void EventBaseCameraShake(int _frame);
	void EventBaseCameraShakeEx(int _strength, float _duration, BattleCamera.SHAKE_DIRECTION _dir);
	UnitBase GetUnit();
}
