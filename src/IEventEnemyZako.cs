/// <summary>
/// Animation events of a minor enemy, received by EventReceiverEnemyZako and
/// EventReceiverEnemyZakoFuwa.
/// </summary>
public interface IEventEnemyZako
{
	void EventZakoDownEnd();
	void EventZakoDownIdleEnd();
	void EventZakoDownReverseEnd();
	void EventZakoDownDamageEnd();
	void EventLineMove();
	void EventLineBack();
	void InitiateBirth(int _anim_id = 0);
}
