/*
 * A serializable list of target objects and method names; Send calls each method by name through
 * SendMessage, in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Framework.Events
{
	[Serializable]
	public class SignalSender
	{
		[SerializeField]
		private List<Receiver> receivers = new List<Receiver>();

		public void Send()
		{
			foreach (var receiver in receivers)
			{
				receiver.Target.SendMessage(receiver.Method);
			}
		}

		[Serializable]
		public class Receiver
		{
			public GameObject Target;
			public string Method;
		}
	}
}
