// Stand-in for Photon PUN, the game's networking: there is no network, so a view calls its RPCs on this
// client, which every target used here includes.
using System;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
	public enum RpcTarget { All }

	[AttributeUsage(AttributeTargets.Method)]
	public class PunRPC : Attribute { }

	public class PhotonView : MonoBehaviour
	{
		MonoBehaviour[] rpcTargets;

		// The record of RPCs sent, for the host.
		public static event Action<string, RpcTarget> Sending;

		public void RefreshRpcMonoBehaviourCache() => rpcTargets = GetComponents<MonoBehaviour>();

		public void RPC(string methodName, RpcTarget target, params object[] parameters)
		{
			Sending?.Invoke(methodName, target);
			if (rpcTargets == null) RefreshRpcMonoBehaviourCache();
			foreach (var b in rpcTargets)
			{
				var method = b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (method != null && method.IsDefined(typeof(PunRPC))) method.Invoke(b, parameters);
			}
		}
	}
}
