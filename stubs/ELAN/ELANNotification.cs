// Stand-in for the ELAN local notification plugin (ELANNotification): one notification the device is to
// show at a set time. send() hands it to ELANManager, which keeps it; nothing is shown here.
using System;

public class ELANNotification
{
	public int ID;
	public string title;
	public string message;
	public bool useSound;
	DateTime m_fire_date;

	public DateTime fireDate
	{
		get { return m_fire_date; }
	}

	public void setFireDate(DateTime date)
	{
		m_fire_date = date;
	}

	public void send()
	{
		ELANManager.Schedule(this);
	}
}
