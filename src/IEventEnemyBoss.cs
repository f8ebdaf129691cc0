/// <summary>
/// Down-state animation events of a boss, received by EventReceiverEnemyBoss.
/// </summary>
public interface IEventEnemyBoss
{
	void EventBossDownEnd();
	void EventBossDownIdleEnd();
	void EventBossDownReverseEnd();
	void EventBossDownDamageEnd();
}
