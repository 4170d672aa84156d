/*
 * Collects text through Write and turns it into QRCodePackets. The text is gzipped into Base64 and
 * split into near-equal chunks of at most MAX_DATA_CHUNK_SIZE characters. Each chunk is then
 * tagged with the channel, a random transmission code and the security code. Status goes from
 * NO_DATA to WRITING on the first Write and to DATA_READY once packets exist; Reset returns it to
 * NO_DATA with a fresh code.
 */
using Ionic.Zlib;
using ZENVORIA.Logging;
using UnityEngine;

public class QRCodeStreamWriter : QRCodeStream
{
	private ILog log = Logger.GetLogger ("QRCodeStreamWriter");

	public enum WRITER_STATUS
	{
		NO_DATA,
		WRITING,
		DATA_READY,
		ERROR,
	}
	
	public WRITER_STATUS Status{ get; private set;}
	
	public QRCodeStreamWriter(int channel, string optionalSecurityCode) : base(channel, optionalSecurityCode)
	{
		Initialize();
	}
	
	private void Initialize()
	{
		transmissionCode = GetRandomTransmissionCode();
		Status = WRITER_STATUS.NO_DATA;
	}
	
	~QRCodeStreamWriter()
	{
	}

	public void Write(string data)
	{
		// Once packets exist, further writes are refused until Reset, so the cached packets always
		// match the buffer.
		if(data == null || Status == WRITER_STATUS.DATA_READY)
		{
			log.Error ("Can't write data with null string or while Status = "+Status);
			return;
		}
		
		Status = WRITER_STATUS.WRITING;
		
		combinedData.Append (data);
	}

	public QRCodePacket[] GeneratePackets()
	{
		if(Status == WRITER_STATUS.DATA_READY)
		{
			log.Debug ("returning already generated data");
			return streamPackets;
		}
		
		if(Status != WRITER_STATUS.WRITING)
		{
			log.Error ("Can't Generate Packets While Status = "+Status);
			return null;
		}
		
		//packets of X size
		//finite number of packets per transmission
		
		string completedData = combinedData.ToString();
		string zippedData = ZipData(completedData);

		int zippedDataLength = zippedData.Length;
		// Example: 650 characters give 2 full packets, and the remainder of 50 raises this to 3.
		// chunkSize becomes 650/3 = 216, plus 1 for the remainder, so the packets carry 217, 217
		// and 216 characters. Fewer than 300 characters give one packet holding the whole string.
		// Empty text or a failed zip gives one packet with empty data.
		int numPackets = zippedDataLength / MAX_DATA_CHUNK_SIZE;

		int chunkSize;

		if(numPackets < 1)
		{
			numPackets = 1;
			chunkSize = zippedDataLength;
		}
		else
		{
			int packetRemainder = zippedDataLength % MAX_DATA_CHUNK_SIZE;
			if(packetRemainder > 0)
			{
				numPackets++;
			}
			
			chunkSize = zippedDataLength / numPackets;
			int chunkRemainder = zippedDataLength % numPackets;
			if(chunkRemainder > 0)
			{
				chunkSize++;
			}
		}

		streamPackets = new QRCodePacket[numPackets];

		for(int i=0; i < numPackets;i++)
		{
			int dataStart = chunkSize * i;
			int dataSize = chunkSize;
			int remainingData = zippedDataLength - dataStart;

			if(dataSize > remainingData)
			{
				dataSize = remainingData;
			}

			string packetData = zippedData.Substring(dataStart, dataSize);

			QRCodePacket qrPacket = new QRCodePacket(channel, transmissionCode, i, numPackets, packetData, SecurityCode);
			streamPackets[i] = qrPacket;
		}

		Status = WRITER_STATUS.DATA_READY;
		
		return streamPackets;
	}
	
	public void Reset(int channel)
	{
		base.Reset(channel, string.Empty);
		Initialize();
	}

	public void Reset(int channel, string optionalSecurityCode)
	{
		base.Reset(channel, optionalSecurityCode);
		Initialize();
	}

	public override string ToString ()
	{
		return string.Format ("[QRCodeStreamWriter: Status={0} ]", Status) 
		                       + base.ToString ();
	}
}
