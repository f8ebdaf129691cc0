/// <summary>
/// Animation events of a player unit, received by EventReceiverPlayer.
/// </summary>
public interface IEventPlayer
{
	void EventPlayerDownDamageEnd();
	void OnJumpAttack();
	void EventLineMove(float time);
	void EventLineBack(float time);
	void EventStepMoveX(float time);
	void EventPlayerCheckCancelAtk();
	void EventSetFace(string _exp);
}
