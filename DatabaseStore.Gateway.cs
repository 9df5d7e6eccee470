/*
 * Lazily pairs each local unicast address with each gateway of its interface, through one nested
 * object that is both the sequence and its cursor. GetGatewayPairs hands that object out in state
 * -2, GetEnumerator claims it or builds a fresh one, and Dispose releases the inner gateway
 * enumerator when one may be open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

public sealed partial class DatabaseStore
{
	/// <summary>
	/// Each unicast address of this machine paired with each gateway of its interface.
	/// </summary>
	public static IEnumerable<KeyValuePair<IPAddress, IPAddress>> GetGatewayPairs()
	{
		// State -2 marks a sequence not yet enumerated, so the first GetEnumerator call on the
		// creating thread can reuse this object.
		return new GatewayPairEnumerator(-2);
	}

	private sealed partial class GatewayPairEnumerator
	{
		/// <summary>
		/// -2 means unclaimed and 0 means claimed; Dispose treats -3 and 1 as holding an open
		/// gateway enumerator.
		/// </summary>
		private int state;
		private int creatingThreadId;
		private NetworkInterface[] interfaces;
		private int index;
		private IPAddress address;
		private IEnumerator<GatewayIPAddressInformation> gatewayEnumerator;
		private KeyValuePair<IPAddress, IPAddress> current;

		KeyValuePair<IPAddress, IPAddress> IEnumerator<KeyValuePair<IPAddress, IPAddress>>.Current
		{
			get { return current; }
		}

		object IEnumerator.Current
		{
			get { return current; }
		}

		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		void IDisposable.Dispose()
		{
			if (state == -3 || state == 1)
			{
				DisposeGatewayEnumerator();
			}
			state = -2;
		}

		private void DisposeGatewayEnumerator()
		{
			state = -1;
			if (gatewayEnumerator != null)
			{
				gatewayEnumerator.Dispose();
			}
		}

		/// <summary>
		/// The first call on the creating thread uses this object; later ones get a fresh one.
		/// </summary>
		IEnumerator<KeyValuePair<IPAddress, IPAddress>> IEnumerable<KeyValuePair<IPAddress, IPAddress>>.GetEnumerator()
		{
			if (state == -2 && creatingThreadId == Environment.CurrentManagedThreadId)
			{
				state = 0;
				return this;
			}
			return new GatewayPairEnumerator(0);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<KeyValuePair<IPAddress, IPAddress>>)this).GetEnumerator();
		}
	}
}
