/*
 * Wraps a QR encoder from the barcode library. It is configured once with an error-correction
 * level and, in the second constructor, with the texture width, height and margin.
 */
using System;
using UnityEngine;
using CielaSpike.Unity.Barcode;
using ZENVORIA.Logging;

public class QRCodeGenerator 
{
	private IBarcodeEncoder qrEncoder;
	private ILog log = Logger.GetLogger ("QRCodeGenerator");
	
	public QRCodeGenerator(QrCodeErrorCorrectionLevel desiredCorrectionLevel)
	{
		qrEncoder = Barcode.GetEncoder(BarcodeType.QRCode, new QrCodeEncodeOptions() {
			ECLevel = desiredCorrectionLevel,
		});
	}
	
	public QRCodeGenerator(QrCodeErrorCorrectionLevel desiredCorrectionLevel, int textureWidth, int textureHeight, int textureMargin)
	{
		qrEncoder = Barcode.GetEncoder(BarcodeType.QRCode, new QrCodeEncodeOptions() {
			ECLevel = desiredCorrectionLevel,
			Width = textureWidth,
			Height = textureHeight,
			Margin = textureMargin,
		});
	}
	
	/// <summary>
	/// Returns the encoded QR image. If encoding throws, it logs an error and returns null, so
	/// callers must handle null.
	/// </summary>
	public Texture2D GetTexture(string data)
	{
		try
		{
			var result = qrEncoder.Encode(data);
			
			return result.GetTexture();
		}
		catch(Exception e)
		{
			log.Error("Unable to generate qr code: "+e);
		}
		
		return null;
	}
}
