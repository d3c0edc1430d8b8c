using System.Net.Sockets;
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace EVVETIA.GEN.Tools {

	public class Ping2 {

		private static LogMessages EventLogger = null;

		private string msgSpace = " ";
		private string msgOpenBracket = "(";
		private string msgCloseBracket = ")";

		public string msgHostReplied = string.Empty;
		public string msgUnknownHost = string.Empty;
		public string msgUnableToFindHost = string.Empty;

		public class IcmpPacket {
			public byte Type;    //type of the packet (8 bits)
			public byte SubCode;    //since type is broad, this for more specific information (8 bits)
			public UInt16 CheckSum;    //a way to see if packet received intact (16 bits)
			public UInt16 Identifier;    //For identifying responses to ICMP requests (16 bits)
			public UInt16 SequenceNumber;    //about as unique as Identifier (16 bits)
			public Byte[] Data;    //optional, useless, data       

			public IcmpPacket() { }
		}

		/// <summary>
		/// Builds one ICMP echo request and sends it lngPingCount times, or forever when the count
		/// is 0; each round opens its own raw socket. iPingResult ends at -1 unless the last round
		/// got a reply, then 0. The returned text gathers one status phrase per round.
		/// </summary>
		public string PingHostEx(string strPingHost, int iPingBytes, uint lngPingCount, uint lngPingTimeout, ref int iPingResult) {
			const int SOCKET_ERROR = -1;
			const int ICMP_ECHO = 8;
			iPingResult = SOCKET_ERROR;
			IPHostEntry hostEntry, localHostEntry;
			int lngBytesReceived = 0;
			int ldwStopTicks = 0;
			int ldwStartTicks = 0;
			int ldwElapsedTicks = 0;
			uint lngPingSent = 0;
			bool blnForever = false;

			string strPingMsg = "";
			//Check that a host name was passed
			try {
				// Any failure to resolve the name ends the call here with the unknown-host text,
				// before any socket is opened.
				hostEntry = Dns.GetHostEntry(strPingHost);
			} catch (Exception) {
				strPingMsg = msgUnknownHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
				return strPingMsg;
			}

			// Takes the first IPv4 address, the only family the socket below can reach.
			IPEndPoint ipRemoteEndPoint = null;
			if (!GetIPEndPoint(hostEntry, ref ipRemoteEndPoint, AddressFamily.InterNetwork)) return "No target network protocol found";
			EndPoint target = ipRemoteEndPoint;

			// The local entry's first IPv4 address only seeds the endpoint that ReceiveFrom
			// overwrites with the sender of each reply.
			localHostEntry = Dns.GetHostEntry(Dns.GetHostName());
			IPEndPoint ipSourceEndPoint = null;
			if (!GetIPEndPoint(localHostEntry, ref ipSourceEndPoint, AddressFamily.InterNetwork)) return "No source network protocol found";
			EndPoint source = ipSourceEndPoint;

			int iPacketSize = 0;
			IcmpPacket objICMPPacket = new IcmpPacket();
			objICMPPacket.Type = ICMP_ECHO;
			objICMPPacket.SubCode = 0;
			objICMPPacket.CheckSum = 0;
			objICMPPacket.Identifier = 45;
			objICMPPacket.SequenceNumber = 0;
			objICMPPacket.Data = new Byte[iPingBytes];

			// jam results into ICMP data portion
			for (int i = 0; i < iPingBytes; i++) {
				objICMPPacket.Data[i] = (byte)'#';
			}

			// With the usual 32 data bytes the packet is 40 bytes: type 1, code 1, checksum 2,
			// identifier 2, sequence 2, then the data.
			iPacketSize = iPingBytes + 8;    // 8 is num bytes in the ICMP header
			// One spare zero byte pads an odd-sized packet to whole 16-bit words for the checksum.
			Byte[] bytSend = new Byte[iPacketSize + 1];
			int iBytes;

			//Get the Bytes array representing the ICMP packet
			iBytes = Serialize(objICMPPacket, bytSend, iPacketSize, iPingBytes);
			// The first pass runs with the checksum at zero, because the checksum has to be
			// computed over the packet with that field empty.
			if (iBytes == SOCKET_ERROR) {
				strPingMsg = "Error in Making Packet";
				return strPingMsg;
			}

			//Calculate the checksum and rebuild packet
			UInt16[] uShortBuffer = new UInt16[Convert.ToInt32(Math.Ceiling((Convert.ToDouble(iBytes) / 2)))];
			int j = 0;
			for (int i = 0; i < uShortBuffer.Length; i++) {
				uShortBuffer[i] = BitConverter.ToUInt16(bytSend, j);
				j += 2;
			}
			objICMPPacket.CheckSum = CheckSum(uShortBuffer);
			Byte[] sendBuffer = new Byte[iPacketSize];

			// The second pass writes the same packet again, now carrying the checksum, into a
			// fresh buffer that is the one actually sent.
			iBytes = Serialize(objICMPPacket, sendBuffer, iPacketSize, iPingBytes);
			if (iBytes == SOCKET_ERROR) {
				strPingMsg = "Error in Making Packet";
				return strPingMsg;
			}

			// if the user chose to ping specific num times, then set
			// the send count.  otherwise, repeat forever, by setting that flag.
			if (lngPingCount == 0) blnForever = true;

			long ldwTotalTicks = 0;
			long lngSuccessPingReceived = 0;
			// The min and max start at the extremes so the first reply sets both.
			int lngMinimumReplyTime = Int32.MaxValue;    // largest signed int is 2147483647, so always overwrite it.
			int lngMaximumReplyTime = Int32.MinValue;    // smallest signed int is -2147483648, so always overwrite it.

			// send and receive pings
			do {
				bool blnReceivedMatch = false;
				// setup socket and set the key attributes
				Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
				// Both timeouts are in milliseconds; the uint is cast to int, so a value above
				// Int32.MaxValue turns negative.
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)lngPingTimeout);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, (int)lngPingTimeout);

				// buffer the packet we are going to receive into
				Byte[] ReceiveBuffer = new Byte[65535];

				// attempt to time-out the receive function
				ldwStartTicks = System.Environment.TickCount;    // maybe get around a code analysis warning
				lngPingSent += 1;
				iBytes = socket.SendTo(sendBuffer, iPacketSize, SocketFlags.None, target);
				if (iBytes == SOCKET_ERROR) {
					// this code doesn't hit often, so for now just ignore the problem
				}

				// timeout control
				lngBytesReceived = 0;
				while (blnReceivedMatch == false) {
					//loop until we get a match or time-out
					try {
						// A receive timeout throws here, so a host that never answers ends up in
						// this catch, not in the -1 check below.
						lngBytesReceived = socket.ReceiveFrom(ReceiveBuffer, 65535, SocketFlags.None, ref source);
					} catch {
						strPingMsg = strPingMsg + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
						blnReceivedMatch = false;
						iPingResult = SOCKET_ERROR;
						break;
					}

					if (lngBytesReceived == SOCKET_ERROR) {
						strPingMsg = strPingMsg + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
						blnReceivedMatch = false;
						iPingResult = SOCKET_ERROR;
						break;
					}

					// valid ping response
					if (lngBytesReceived > 0) {
						blnReceivedMatch = true;
						ldwStopTicks = System.Environment.TickCount;
						// TickCount wraps around about every 24.9 days, but the int subtraction
						// still gives the right difference across the wrap.
						ldwElapsedTicks = (ldwStopTicks - ldwStartTicks);

						// assign the ping results
						if (lngBytesReceived == 56) {
							strPingMsg = strPingMsg + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
							iPingResult = SOCKET_ERROR;
							break;
						}
						// The reply came but took longer than the timeout: the round counts as
						// failed, and the code waits a second before going on.
						if (ldwElapsedTicks > (long)lngPingTimeout) {
							strPingMsg = strPingMsg + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
							blnReceivedMatch = false;
							// Sleep just a bit
							TimeSpan TimeToSleep = TimeSpan.FromMilliseconds(1000);
							Thread.Sleep(TimeToSleep);
							iPingResult = SOCKET_ERROR;
							break;
						} else if (ldwElapsedTicks < 10) {
							strPingMsg = strPingMsg + msgHostReplied + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
							iPingResult = 0;
						} else {
							strPingMsg = strPingMsg + msgHostReplied + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
							iPingResult = 0;
						}
						break;
					}
				} // while

				// update stats to use on exit
				if (blnReceivedMatch) {
					lngSuccessPingReceived++;
					ldwTotalTicks += ldwElapsedTicks;
					if (ldwElapsedTicks > lngMaximumReplyTime) lngMaximumReplyTime = ldwElapsedTicks;
					if (ldwElapsedTicks < lngMinimumReplyTime) lngMinimumReplyTime = ldwElapsedTicks;
				}

				// pause before sending next ping
				// only pause when target host answers ping
				if ((blnReceivedMatch) && (blnForever | (lngPingSent < lngPingCount))) {
					TimeSpan TimeToSleep = TimeSpan.FromMilliseconds(1000);
					Thread.Sleep(TimeToSleep);
				}

				// Socket Shutdown https://msdn.microsoft.com/en-us/library/system.net.sockets.socket.shutdown%28v=vs.110%29.aspx
				socket.Shutdown(SocketShutdown.Both);
				socket.Close();

			} while (blnForever | lngPingSent < lngPingCount);

			return strPingMsg;
		}

		/// <summary>
		/// Sends a ping
		/// </summary>
		/// <param name="strPingHost">Host name or IP Address</param>
		/// <param name="iPingBytes">Specifies the size in bytes of buffer to send. 32 is a normal ping</param>
		/// <param name="lngPingCount">Express the number of pings to send. Anything less than one means forever</param>
		/// <param name="lngPingTimeout">Specifies how long to wait for a reply to each successful send</param>
		public string PingHost(string strPingHost, int iPingBytes, uint lngPingCount, uint lngPingTimeout) {
			IPHostEntry hostEntry, localHostEntry;
			int lngBytesReceived = 0;
			int ldwStopTicks = 0;
			int ldwStartTicks = 0;
			int ldwElapsedTicks = 0;
			uint lngPingSent = 0;
			bool blnForever = false;
			string strPingMsg = "";
			Socket Sender = null;

			//Check that a host name was passed
			try {
				hostEntry = Dns.GetHostEntry(strPingHost);
			} catch (Exception) {
				strPingMsg = msgUnknownHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
				return strPingMsg;
			}

			// PACKAGE TARGET HOST DATA     
			IPEndPoint ipRemoteEndPoint = null;
			EndPoint target = null;
			// Only an IPv4 address fits the InterNetwork raw socket opened below.
			if (GetIPEndPoint(hostEntry, ref ipRemoteEndPoint, AddressFamily.InterNetwork)) {
				target = ipRemoteEndPoint;
			}
			else {
				return "No target network protocol found";
			}

			// PACKAGE OUTPUT SOURCE HOST DATA 
			// Net.Dns.GetHostName()  returns the host name for the local computer.
			// Net.Dns.GetHostEntry() returns the Internet host information for the specified host.
			localHostEntry = Dns.GetHostEntry(Dns.GetHostName());
			IPEndPoint ipSourceEndPoint = null;
			EndPoint source = null;
			if (GetIPEndPoint(localHostEntry, ref ipSourceEndPoint, AddressFamily.InterNetwork)) {
				source = ipSourceEndPoint;
			}
			else {
				return "No source network protocol found";
			}


			// step 1 - BUILD THE PING STRING TO SEND    
			// **********************************************************            
			int iPacketSize = 0;
			IcmpPacket objICMPPacket = new IcmpPacket();
			objICMPPacket.Type = 8;
			objICMPPacket.SubCode = 0;
			objICMPPacket.CheckSum = 0;
			objICMPPacket.Identifier = 45;
			objICMPPacket.SequenceNumber = 0;
			objICMPPacket.Data = new Byte[iPingBytes];

			// jam results into ICMP data portion
			for (int i = 0; i < iPingBytes; i++) {
				objICMPPacket.Data[i] = (byte)'#';
			}

			iPacketSize = iPingBytes + 8;    // 8 is num bytes in the ICMP header
			// One spare zero byte pads an odd-sized packet to whole 16-bit words for the checksum.
			Byte[] bytSend = new Byte[iPacketSize + 1];
			int iBytes;

			//Get the Bytes array representing the ICMP packet
			iBytes = Serialize(objICMPPacket, bytSend, iPacketSize, iPingBytes);
			if (iBytes == -1) {
				strPingMsg = "Error in Making Packet";
				return strPingMsg;
			}

			//Calculate the checksum and rebuild packet, starting by building array
			UInt16[] uShortBuffer = new UInt16[Convert.ToInt32(Math.Ceiling((Convert.ToDouble(iBytes) / 2)))];
			int j = 0;
			for (uint i = 0; i < uShortBuffer.Length; i++) {
				uShortBuffer[i] = BitConverter.ToUInt16(bytSend, j);
				j += 2;
			}
			objICMPPacket.CheckSum = CheckSum(uShortBuffer);
			Byte[] sendBuffer = new Byte[iPacketSize];

			iBytes = Serialize(objICMPPacket, sendBuffer, iPacketSize, iPingBytes);
			if (iBytes == -1) {
				strPingMsg = "Error in Making Packet";
				return strPingMsg;
			}

			// if the user chose to ping specific num times, then set
			// the send count.  otherwise, repeat forever, by setting that flag.
			if (lngPingCount == 0) blnForever = true;

			long ldwTotalTicks = 0;
			long lngPingsReceived = 0;
			int lngMinimumReplyTime = Int32.MaxValue;    // largest signed int is 2147483647, so always overwrite it.
			int lngMaximumReplyTime = Int32.MinValue;    // smallest signed int is -2147483648, so always overwrite it.

			// send and receive pings
			do {
				bool blnReceivedMatch = false;
				// setup socket and set the key attributes
				Sender = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
				Sender.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)lngPingTimeout);
				Sender.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, (int)lngPingTimeout);

				// buffer the packet we are going to receive into
				Byte[] ReceiveBuffer = new Byte[65535];

				// attempt to time-out the receive function
				ldwStartTicks = System.Environment.TickCount;    // maybe get around a code analysis warning
				lngPingSent += 1;
				iBytes = Sender.SendTo(sendBuffer, iPacketSize, SocketFlags.None, target);
				if (iBytes == -1) {
					// this code doesn't hit often, so for now just ignore the problem
				}

				// timeout control
				lngBytesReceived = 0;
				while (blnReceivedMatch == false) {
					//loop until we get a match or time-out
					try {
						// source must be an IPv4 endpoint, matching the socket, because
						// ReceiveFrom refills it with the sender's address.
						lngBytesReceived = Sender.ReceiveFrom(ReceiveBuffer, 65535, SocketFlags.None, ref source);
					} catch {
						strPingMsg = strPingMsg + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
						blnReceivedMatch = false;
						break;
					}

					if (lngBytesReceived == -1) {
						strPingMsg = strPingMsg + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
						blnReceivedMatch = false;
						break;
					}

					// valid ping response
					if (lngBytesReceived > 0) {
						blnReceivedMatch = true;
						ldwStopTicks = System.Environment.TickCount;
						ldwElapsedTicks = (ldwStopTicks - ldwStartTicks);

						// assign the ping results
						if (lngBytesReceived == 56) {
							strPingMsg = strPingMsg + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
							break;
						}

						// way too long
						if (ldwElapsedTicks > (long)lngPingTimeout) {
							strPingMsg = strPingMsg + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
							blnReceivedMatch = false;
							// Sleep just a bit
							TimeSpan TimeToSleep = TimeSpan.FromMilliseconds(1000);
							Thread.Sleep(TimeToSleep);
							break;
						} else if (ldwElapsedTicks < 10) {
							strPingMsg = strPingMsg + msgHostReplied + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
						} else {
							strPingMsg = strPingMsg + msgHostReplied + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
						}
						break;
					}
				} // while


				// update stats to use on exit
				if (blnReceivedMatch) {
					lngPingsReceived++;
					ldwTotalTicks += ldwElapsedTicks;
					if (ldwElapsedTicks > lngMaximumReplyTime) lngMaximumReplyTime = ldwElapsedTicks;
					if (ldwElapsedTicks < lngMinimumReplyTime) lngMinimumReplyTime = ldwElapsedTicks;
				}

				// pause before sending next ping
				// only pause when target host answers ping
				if ((blnReceivedMatch) && (blnForever | (lngPingSent < lngPingCount))) {
					TimeSpan TimeToSleep = TimeSpan.FromMilliseconds(1000);
					Thread.Sleep(TimeToSleep);
				}

				// Socket Shutdown https://msdn.microsoft.com/en-us/library/system.net.sockets.socket.shutdown%28v=vs.110%29.aspx
				Sender.Shutdown(SocketShutdown.Both);
				Sender.Close();

			} while (blnForever | lngPingSent < lngPingCount);

			return strPingMsg;
		}

		//Function to convert a the ICMP class into an array of Bytes to be sent
		//as the Ping packet
		public static int Serialize(IcmpPacket ThisPacket, byte[] Buffer, int PacketSize, int PingData) {
			int ArrayPos = 0;

			// icmp packet
			byte[] MessageType = new byte[1];
			MessageType[0] = ThisPacket.Type;

			byte[] SubCode = new byte[1];
			SubCode[0] = ThisPacket.SubCode;

			byte[] CheckSum = BitConverter.GetBytes(ThisPacket.CheckSum);
			byte[] Identifier = BitConverter.GetBytes(ThisPacket.Identifier);
			byte[] SequenceNumber = BitConverter.GetBytes(ThisPacket.SequenceNumber);

			Array.Copy(MessageType, 0, Buffer, ArrayPos, MessageType.Length);
			ArrayPos += MessageType.Length;
			Array.Copy(SubCode, 0, Buffer, ArrayPos, SubCode.Length);
			ArrayPos += SubCode.Length;
			Array.Copy(CheckSum, 0, Buffer, ArrayPos, CheckSum.Length);
			ArrayPos += CheckSum.Length;
			Array.Copy(Identifier, 0, Buffer, ArrayPos, Identifier.Length);
			ArrayPos += Identifier.Length;
			Array.Copy(SequenceNumber, 0, Buffer, ArrayPos, SequenceNumber.Length);
			ArrayPos += SequenceNumber.Length;
			Array.Copy(ThisPacket.Data, 0, Buffer, ArrayPos, PingData);    // copies data segment
			ArrayPos = ArrayPos + PingData;

			if (ArrayPos != PacketSize) {
				// failure
				return -1;
			}

			// success
			return ArrayPos;
		}

		/// <summary>
		/// Standard Internet checksum: the 16-bit words are added, the carries folded back in
		/// twice, and the result inverted. Example: 0xFFFF + 0x0002 = 0x10001, which folds to
		/// 0x0001 + 1 = 0x0002 and inverts to 0xFFFD.
		/// </summary>
		public static UInt16 CheckSum(UInt16[] BufferToChecksum) {
			// Start with zero
			int CheckSum = 0;
			for (uint i = 0; i < BufferToChecksum.Length; i++) {
				// Add each segment of the ICMP header
				CheckSum += BufferToChecksum[i];
			}
			// Take only 16 bits out of the 32 bit sum and add up the carries
			CheckSum = (CheckSum >> 16) + (CheckSum & 0xffff);

			// One's complement the result
			CheckSum += (CheckSum >> 16);

			return (UInt16)(~CheckSum);
		}



		public static bool GetIPEndPoint(ref IPEndPoint ipep) {
			return GetIPEndPointForFamily(ref ipep, AddressFamily.InterNetwork);
		}

		public static bool GetIPEndPoint(ref IPEndPoint ipep, AddressFamily addrFamily) {
			return GetIPEndPointForFamily(ref ipep, addrFamily);
		}

		public static bool GetIPEndPoint(IPHostEntry hostEntry, ref IPEndPoint ipep) {
			return GetIPEndPointForFamily(hostEntry, ref ipep, AddressFamily.InterNetwork);
		}

		public static bool GetIPEndPoint(IPHostEntry hostEntry, ref IPEndPoint ipep, AddressFamily addrFamily) {
			return GetIPEndPointForFamily(hostEntry, ref ipep, addrFamily);
		}

		/// <summary>
		/// Looks up the local machine itself and returns its first address of the given family. It
		/// returns false when there is none or the lookup throws.
		/// </summary>
		private static bool GetIPEndPointForFamily(ref IPEndPoint ipep, AddressFamily addrFamily) {
			bool bSuccess = true;
			IPHostEntry serverHostEntry = null;
			IPAddress[] serverAddresses;
			string strLocalHostName = string.Empty;
			bool bAddrFound = false;

			try {
				strLocalHostName = Dns.GetHostName();
				serverHostEntry = Dns.GetHostEntry(strLocalHostName);
				serverAddresses = serverHostEntry.AddressList;

				for (int i = 0; i < serverAddresses.Length && !bAddrFound; i++) {
					if (serverAddresses[i].AddressFamily == addrFamily) {
						ipep = new IPEndPoint(serverAddresses[i], 0);
						bAddrFound = true;
					}
				}

				if (!bAddrFound) {
					bSuccess = false;
				}
			} catch (Exception e) {
				bSuccess = false;
				EventLogger = new LogMessages("Generic");
				EventLogger.LogError("Failed to get IPEndPoint 1: ", e);
			}

			return bSuccess;
		}

		/// <summary>
		/// Like the overload above, but it searches a host entry the caller supplies. ipep is left
		/// untouched on failure.
		/// </summary>
		private static bool GetIPEndPointForFamily(IPHostEntry hostEntry, ref IPEndPoint ipep, AddressFamily addrFamily) {
			bool bSuccess = true;
			bool bAddrFound = false;

			try {
				for (int i = 0; i < hostEntry.AddressList.Length && !bAddrFound; i++) {
					if (hostEntry.AddressList[i].AddressFamily == addrFamily) {
						ipep = new IPEndPoint(hostEntry.AddressList[i], 0);
						bAddrFound = true;
					}
				}
				if (!bAddrFound) {
					bSuccess = false;
				}
			} catch (Exception e) {
				bSuccess = false;
				EventLogger = new LogMessages("Generic");
				EventLogger.LogError("Failed to get IPEndPoint 2: ", e);
			}
			return bSuccess;
		}




	} // end class Ping2

} // end namespace
