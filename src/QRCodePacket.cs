/*
 * Holds one piece of a QR transmission together with its text form. The first constructor builds a
 * packet to send and stamps it with an MD5 hash. The second parses scanned text back into the
 * fields and recomputes the hash with the given security code, so both ends need the same code.
 * Status reports whether parsing and that check succeeded.
 */
using System;
using ZENVORIA.Logging;
using UnityEngine;

public class QRCodePacket
{
	const string MR_SALT = "YOUR_SALT_PLACEHOLDER_1";
	const string MRS_PEPPER = "YOUR_SALT_PLACEHOLDER_2";
	const string PAPRIKA = "YOUR_SALT_PLACEHOLDER_3";
	
	private ILog log = Logger.GetLogger ("QRCodePacket");

	public int channel{ get; private set; }
	public string transmissionCode { get; private set; }
	public int packetNumber { get; private set; }
	public int totalPackets { get; private set; }
	public string data { get; private set; }
	public string dataHash { get; private set; }
	
	public PACKET_STATUS Status { get; private set; }

	public enum PACKET_STATUS
	{
		OK,
		BAD_HASH,
		ERROR,
	}

	public string QRData
	{
		get
		{
			// Fields are space-separated in the order channel, code, packet number, total, hash,
			// data. For example, channel 2, code "abc", packet 0 of 3 gives "2 abc 0 3 ", then the
			// hash, a space and the data.
			return channel + " "+transmissionCode + " " + packetNumber + " " + totalPackets + " " + dataHash + " " + data;
		}
	}
	
	public int QRDataLength
	{
		get
		{
			return QRData.Length;
		}
	}
	
	public QRCodePacket (int channel, string trasmissionCode, int packetNumber, int totalPackets, string data, string securityCode)
	{
		try 
		{
			
			this.channel = channel;
			this.transmissionCode = trasmissionCode;
			this.packetNumber = packetNumber;
			this.totalPackets = totalPackets;
			this.data = data;
			
			securityCode = securityCode != null ? securityCode : string.Empty;
			dataHash = MakeHash(securityCode);
		} 
		catch (Exception e) 
		{
			log.Warn("Failed to create QRCodePacket 1: "+e);

			Status = PACKET_STATUS.ERROR;
		}
	}
	
	public QRCodePacket (string qrData, string securityCode)
	{
		try 
		{
			// The limit of 6 keeps any spaces in the data inside the last part. Fewer than six
			// parts, or a non-numeric number, throws and sets Status to ERROR.
			string[] dataSplit = qrData.Split(new char[]{' '}, 6);
			
			this.channel = Convert.ToInt32(dataSplit[0]);
			this.transmissionCode = dataSplit[1];
			this.packetNumber = Convert.ToInt32(dataSplit[2]);
			this.totalPackets = Convert.ToInt32(dataSplit[3]);
			this.dataHash = dataSplit[4];
			this.data = dataSplit[5];
			
			// A null security code adds nothing to the concatenation, the same as the empty string
			// the first constructor substitutes. On a mismatch the data is blanked and Status
			// becomes BAD_HASH; otherwise it keeps its default, OK.
			string hash = MakeHash(securityCode);
			if(string.Compare(hash, this.dataHash) != 0)
			{
				data = string.Empty;
				Status = PACKET_STATUS.BAD_HASH;
			}
		} 
		catch (Exception e) 
		{
			log.Warn("Failed to create QRCodePacket 2: "+e);

			Status = PACKET_STATUS.ERROR;
		}
	}
	
	private string MakeHash(string securityCode)
	{
		// Fields must be set before this runs, because they all feed the hash along with the three
		// constants.
		string hashData = channel + transmissionCode + MR_SALT + packetNumber + MRS_PEPPER + totalPackets + PAPRIKA + data + securityCode;
		string result = CryptoUtil.MD5HashTextData(hashData);
		
		return result;
	}

	public override string ToString ()
	{
		return string.Format ("[QRCodePacket: transmissionCode={0}, packetNumber={1}, totalPackets={2}, data={3}, dataHash={4}, Status={5}, QRData={6}, QRDataLength={7}, channel={8}]", 
		                      transmissionCode, packetNumber, totalPackets, data, dataHash, Status, QRData, QRDataLength,channel);
	}
}
