/*
 * Reassembles a payload sent as a sequence of QR-code packets. Each Read parses one scanned string
 * into a QRCodePacket checked against the security code. It then rejects the packet unless it
 * matches the channel, has a valid index, agrees with the count and transmission code of the first
 * accepted packet, and is the next expected number. The first accepted packet sizes the inherited
 * packet array, and when the last slot is filled the packet data are joined and unzipped into
 * Data. Status then becomes COMPLETE and stays so until Reset.
 */
using System;
using Ionic.Zlib;
using ZENVORIA.Logging;
using UnityEngine;

public class QRCodeStreamReader : QRCodeStream
{
	public const bool ENFORCE_IN_ORDER_PACKETS = true;

	private ILog log = Logger.GetLogger ("QRCodeStreamReader");
	
	public enum READER_STATUS
	{
		INCOMPLETE,
		COMPLETE,
	}

	public enum READ_STATUS
	{
		OK,
		ERROR,
		BAD_HASH,
		BAD_SEQUENCE,
		DUPLICATE,
		OUT_OF_ORDER,
		WRONG_CHANNEL,
	}
	
	public READER_STATUS Status{ get; private set;}
	
	private string data;
	/// <summary>
	/// Until every packet has arrived this logs an error and returns an empty string, so callers
	/// should check Status first.
	/// </summary>
	public string Data
	{
		get
		{
			if(Status != READER_STATUS.COMPLETE)
			{
				log.Error("DATA IS NOT COMPLETE");
				return string.Empty;
			}

			return data;
		}
	}
	
	public int PacketsRequiredToComplete{ get; private set;}
	public int RequiredPacketCount{ get; private set;}
	public int ExpectedPacketNumber{ get; private set;}
	
	/// <summary>
	/// The constructors leave Status, the counters and data at their defaults, which match what
	/// Initialize sets.
	/// </summary>
	public QRCodeStreamReader(int channel) : base(channel, string.Empty)
	{

	}

	public QRCodeStreamReader(int channel, string optionalSecurityCode) : base(channel, optionalSecurityCode)
	{
		
	}
	
	private void Initialize()
	{
		Status = READER_STATUS.INCOMPLETE;
		PacketsRequiredToComplete = 0;
		RequiredPacketCount = 0;
		ExpectedPacketNumber = 0;
		
		data = null;
		
	}
	
	public READ_STATUS Read(string qrData)
	{
		if(Status == READER_STATUS.COMPLETE)
		{
			return READ_STATUS.ERROR;
		}
		
		QRCodePacket decodedPacket = new QRCodePacket(qrData, SecurityCode);

		if(decodedPacket.Status != QRCodePacket.PACKET_STATUS.OK)
		{
			if(decodedPacket.Status == QRCodePacket.PACKET_STATUS.BAD_HASH)
			{
				return READ_STATUS.BAD_HASH;
			}
			else
			{
				return READ_STATUS.ERROR;
			}
		}
		
		if(decodedPacket.channel != this.channel)
		{
			return READ_STATUS.WRONG_CHANNEL;
		}

		// This bounds check lets packetNumber be used directly as an index into streamPackets
		// below.
		if(decodedPacket.totalPackets < 1 || decodedPacket.packetNumber < 0 || decodedPacket.packetNumber >= decodedPacket.totalPackets)
		{
			return READ_STATUS.ERROR;
		}

		// streamPackets is null until a packet has been accepted, so this consistency check only
		// applies from the second packet on.
		if(streamPackets != null && (decodedPacket.totalPackets != RequiredPacketCount || decodedPacket.totalPackets != streamPackets.Length || decodedPacket.transmissionCode != transmissionCode))
		{
			return READ_STATUS.BAD_SEQUENCE;
		}

		// Packets must arrive strictly in order. With 3 packets, reading 0 and then 2 returns
		// OUT_OF_ORDER for 2, and rescanning 0 after it was accepted also returns OUT_OF_ORDER
		// because ExpectedPacketNumber is already 1.
		if(ExpectedPacketNumber == decodedPacket.packetNumber)
		{
			ExpectedPacketNumber++;
		}
		else
		{
			return READ_STATUS.OUT_OF_ORDER;
		}
		
		if(streamPackets == null)
		{
			try
			{
				//first packet... allocate memory for packets...
				RequiredPacketCount = decodedPacket.totalPackets;
				PacketsRequiredToComplete = RequiredPacketCount;
				transmissionCode = decodedPacket.transmissionCode;

				streamPackets = new QRCodePacket[decodedPacket.totalPackets];
			}
			catch(Exception e)
			{
				log.Warn ("error setting up buffer: "+e);
				return READ_STATUS.ERROR;
			}
		}
		
		//add in the new packet...
		int writeLocation = decodedPacket.packetNumber;
		if(streamPackets[writeLocation] == null)
		{
			streamPackets[writeLocation] = decodedPacket;
			PacketsRequiredToComplete--;
			
			// PacketsRequiredToComplete counts down from totalPackets, for example 3 to 2 to 1 to
			// 0, and reaching zero assembles the data inside the same Read call.
			if(PacketsRequiredToComplete == 0)
			{
				OnAllPacketsReceived();
			}
		}
		else
		{
			return READ_STATUS.DUPLICATE;
		}
		
		return READ_STATUS.OK;
	}

	public void Reset(int channel)
	{
		base.Reset(channel, string.Empty);
		Initialize ();
	}

	public void Reset(int channel, string optionalSecurityCode)
	{
		base.Reset(channel, optionalSecurityCode);
		Initialize ();
	}
	
	private void OnAllPacketsReceived()
	{
		for(int i=0; i < streamPackets.Length; i++)
		{
			// Appending by index keeps the joined string in packet-number order before it is
			// unzipped.
			combinedData.Append(streamPackets[i].data);
		}
		
		string zippedData = combinedData.ToString();
		
		data = UnzipData(zippedData);
		
		Status = READER_STATUS.COMPLETE;
	}
	
	public override string ToString ()
	{
		return string.Format ("[QRCodeStreamReader: Status={0}, Data={1}, PacketsRequiredToComplete={2}, RequiredPacketCount={3}, ExpectedPacketNumber={4}]"
		                    + base.ToString (), Status, data != null ? data : string.Empty, PacketsRequiredToComplete, RequiredPacketCount, ExpectedPacketNumber);
	}
}
