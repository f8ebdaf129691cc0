/// <summary>
/// Animation events of the cannon, received by EventReceiverCannon.
/// </summary>
public interface IEventCannon
{
	void EventCannonStandbySetUnit();
	void EventCannonSpawnUnit();
}
