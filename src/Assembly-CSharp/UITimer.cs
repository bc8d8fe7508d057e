/*
 * Shows a countdown to a stored target time, rewriting day, hour, minute and second labels every
 * frame from the remaining TimeSpan. Awake sets the target to now, so the labels read zero until
 * SetCountDownTo is called. Once the target passes they stay at zero instead of going negative.
 */
using System;
using leash.core.serialization;
using leash.core.time;
using UnityEngine;
using UnityEngine.UI;

public class UITimer : MonoBehaviour{
	private DateTime destTime;
	public GameObject days;
	public GameObject hours;
	public GameObject minutes;
	public GameObject seconds;
	public string m_formatString = "00";

	public void SetCountDownTo(DateTime date){
		this.destTime = date;
	}

	public void SetCountDownTo(TimeSpan span){
		this.destTime = AppTime.Now.Add (span);
	}

	private void Awake(){
		this.destTime = AppTime.Now;
	}

	private void Update(){
		bool flag = DateTime.Compare (this.destTime, AppTime.Now) <= 0;
		if (flag) {
			this.setLabelSafe (this.days, 0);
			this.setLabelSafe (this.hours, 0);
			this.setLabelSafe (this.minutes, 0);
			this.setLabelSafe (this.seconds, 0);
		} else {
			TimeSpan timeSpan = this.destTime.Subtract (AppTime.Now);
			// Days are unbounded while the other parts wrap. For example, 1 day 2:03:04 remaining
			// shows 01, 02, 03, 04 with the default "00" format.
			this.setLabelSafe (this.days, timeSpan.Days);
			this.setLabelSafe (this.hours, timeSpan.Hours);
			this.setLabelSafe (this.minutes, timeSpan.Minutes);
			this.setLabelSafe (this.seconds, timeSpan.Seconds);
		}
	}

	private void setLabelSafe(GameObject label, int nValue){
		if (label != null) {
			// Each assigned label object must carry a Text component.
			label.GetComponent<Text> ().text = nValue.ToString (this.m_formatString);
		}
	}
}
