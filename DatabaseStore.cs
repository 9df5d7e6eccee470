/*
 * Lazily yields one pair per gateway of each network interface: the interface's first unicast
 * address and that gateway's address. MoveNext resumes by state: 0 fetches the interfaces, 1
 * continues the current gateway enumerator, anything else ends enumeration.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;

public sealed partial class DatabaseStore {
	private sealed partial class GatewayPairEnumerator : IEnumerable<KeyValuePair<IPAddress, IPAddress>>, IEnumerable, IEnumerator<KeyValuePair<IPAddress, IPAddress>>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public GatewayPairEnumerator(int initialState)
		{
			state = initialState;
			creatingThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			bool completed = false;
			try
			{
				bool resumeGateways = false;
				switch (state)
				{
				case 0:
					state = -1;
					interfaces = NetworkInterface.GetAllNetworkInterfaces();
					index = 0;
					break;
				case 1:
					state = -3;
					resumeGateways = true;
					break;
				default:
					completed = true;
					return false;
				}
				// On resume the index check is bypassed so the pending gateway enumerator
				// continues.
				while (resumeGateways || index < interfaces.Length)
				{
					if (!resumeGateways)
					{
						IPInterfaceProperties properties = interfaces[index].GetIPProperties();
						// Interfaces with no unicast address yield nothing, even if they have
						// gateways.
						if (properties == null || properties.UnicastAddresses.Count <= 0)
						{
							index++;
							continue;
						}
						address = properties.UnicastAddresses[0].Address;
						gatewayEnumerator = properties.GatewayAddresses.GetEnumerator();
						state = -3;
					}
					resumeGateways = false;
					if (gatewayEnumerator.MoveNext())
					{
						GatewayIPAddressInformation gatewayIPAddressInformation = gatewayEnumerator.Current;
						current = new KeyValuePair<IPAddress, IPAddress>(address, gatewayIPAddressInformation.Address);
						// State 1 makes the next call resume at this interface's next gateway.
						state = 1;
						completed = true;
						return true;
					}
					DisposeGatewayEnumerator();
					gatewayEnumerator = null;
					address = null;
					index++;
				}
				interfaces = null;
				completed = true;
				return false;
			}
			finally
			{
				// False only when an exception escapes, which disposes the enumerator.
				if (!completed)
				{
					((IDisposable)this).Dispose();
				}
			}
		}
	}
}
