/*
 * Shared base for QR transmission streams. It keeps the channel, optional security code,
 * transmission code, accumulated text and generated packets, and provides helpers that gzip text
 * into Base64 and back. Static helpers draw random codes from fixed alphabets using a
 * cryptographic generator. Reset empties the buffer and the packets and sets a new channel and
 * security code.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zlib;
using UnityEngine;
using CielaSpike.Unity.Barcode;
using ZENVORIA.Logging;

public class QRCodeStream 
{
	public const int MAX_DATA_CHUNK_SIZE = 300;
	public const int MAX_TRANSMISSION_CODE_LENGTH = 4;
	public const int MAX_SECURITY_CODE_LENGTH = 3;
	public const string VALID_TRANSMISSION_CODE_CHARACTERS = "abcdefhijklnopqrstuvxyzABCDEFHIJKLNOPQRSTUVWXYZ0345789";
	public const string VALID_SECURITY_CODE_CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
	
	protected QRCodePacket[] streamPackets;
	
	private ILog baseLog = Logger.GetLogger("QRCodeStream");

	protected StringBuilder combinedData = new StringBuilder();
	protected string transmissionCode = string.Empty;
	
	protected QRCodeStream(int channel, string securityCode)
	{
		SecurityCode = securityCode != null ? securityCode : string.Empty;
		this.channel = channel;
	}
	
	public static string GetRandomTransmissionCode()
	{
		return GetRandomString(VALID_TRANSMISSION_CODE_CHARACTERS, 3);
	}
	
	public static string GetRandomSecurityCode()
	{
		return GetRandomString(VALID_SECURITY_CODE_CHARACTERS, 3);
	}
	
	private static string GetRandomString(string validCharacters, int length)
	{
		RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
		StringBuilder builder = new StringBuilder(length);
		byte[] randomBytes = new byte[4];
		
		// Each character uses four random bytes read as a uint and reduced modulo the alphabet
		// length. With the 36-character security alphabet, a value of 100 gives index 28, the
		// character '2'.
		for(int i=0; i< length;i++)
		{
			random.GetBytes(randomBytes);
			uint randomValue = BitConverter.ToUInt32(randomBytes, 0);
			builder.Append(validCharacters[(int)(randomValue % (uint)validCharacters.Length)]);
		}

		return builder.ToString();
	}
	
	~QRCodeStream()
	{
		Reset(0,null);
	}
	
	protected string ZipData(string data)
	{
		string zippedData = string.Empty;

		if(string.IsNullOrEmpty(data))
		{
			return zippedData;
		}

		try 
		{
			var encoding = new UTF8Encoding();
			byte[] dataBytes = encoding.GetBytes(data);
			// Base64 turns the compressed bytes into text with no spaces, which suits the
			// space-separated packet format. Null, empty or failing input yields an empty string.
			byte[] zippedDataBytes = GZipStream.CompressBuffer(dataBytes);
			zippedData = Convert.ToBase64String(zippedDataBytes);
		} 
		catch (Exception e) 
		{
			baseLog.Warn("Failed To Zip: "+e);
		}
		
		return zippedData;
	}
	
	/// <summary>
	/// Reverses ZipData by Base64-decoding, gunzipping and UTF-8 decoding. Null or empty input
	/// returns an empty string; a decoding failure also returns an empty string, after a warning.
	/// </summary>
	protected string UnzipData(string data)
	{
		string unzippedString = string.Empty;
		
		if(string.IsNullOrEmpty(data))
		{
			return unzippedString;
		}
		
		try {
			var encoding = new UTF8Encoding();
			byte[] zippedDataBytes = Convert.FromBase64String(data);
			byte[] unzippedDataBytes = GZipStream.UncompressBuffer(zippedDataBytes);
			unzippedString = encoding.GetString(unzippedDataBytes);
		}
		catch (Exception e)
		{
			baseLog.Warn("Failed To Zip: "+e);
		}
		
		return unzippedString;
	}

	protected void Reset(int channel, string securityCode)
	{
		combinedData = new StringBuilder();
		streamPackets = null;

		SecurityCode = securityCode != null ? securityCode : string.Empty;
		this.channel = channel;
	}

	protected string SecurityCode{ get; private set;}
	public int channel{ get; private set; }
	
	/// <summary>
	/// This is 0 until packets are generated, and again after Reset.
	/// </summary>
	public int NumberOfPackets
	{
		get
		{
			if(streamPackets == null)
			{
				return 0;
			}
			
			return streamPackets.Length;
		}
	}
	
	public override string ToString ()
	{
		return string.Format ("[QRCodeStream: SecurityCode={0}, NumPackets={1}, transmissionCode={2}, combinedData={3}, channel={4}]"
		                    , SecurityCode, NumberOfPackets, transmissionCode, combinedData, channel);
	}
}
