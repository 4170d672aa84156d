/*
 * Drives a device camera as a QR-code scanner. Awake attaches a WebCamDecoder limited to QR codes,
 * StartReader picks a camera and starts decoding through a coroutine, and Update polls the decoder
 * each frame to pass each successful text to the caller. The started and ready flags gate these
 * paths: started is set as soon as startup begins, and ready only once the texture plays and
 * decoding has spun up. PauseReader keeps the texture for reuse while StopReader drops it, and
 * both clear the flags so the next StartReader runs the full startup again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZENVORIA.Logging;
using UnityEngine;
using CielaSpike.Unity.Barcode;

public class QRCodeReader : MonoBehaviour
{
	public delegate void OnReaderStarted(bool success);
	public delegate void OnMessageRead(string message);
	
	[SerializeField]
	private int readIntervalMilliseconds = 100;

	[SerializeField]
	private bool showPluginDebug;
	
	[SerializeField]
	private bool tryHarder;
	
	[SerializeField]
	private bool enableDesiredParameters;
	
	[SerializeField]
	private int desiredWidth;
	
	[SerializeField]
	private int desiredHeight;
	
	[SerializeField]
	private int desiredFPS;
	
	private WebCamDecoder decoder;

	private bool started;
	private bool ready;
	
	private OnMessageRead onMessageReadCallback;

	private ILog log = Logger.GetLogger ("QRCodeReader");
	
	public WebCamTexture ReaderTexture{ get; private set; }
	
	void Awake()
	{
		// Decoder options are copied once here, so changing tryHarder or readIntervalMilliseconds
		// after Awake does not reach the decoder.
		decoder = gameObject.AddComponent<WebCamDecoder>();
		if(decoder == null)
		{
			log.Error("CREATED NULL DECODER!");
			return;
		}
		
		List<BarcodeType> allowedTypes = new List<BarcodeType>();
		allowedTypes.Add(BarcodeType.QRCode);
		
		decoder.Options.AutoRotate = true;
		decoder.Options.TryInverted = true;
		decoder.Options.PossibleTypes = allowedTypes;
		decoder.Options.TryHarder = tryHarder;
		decoder.DecodeIntervalMilliseconds = readIntervalMilliseconds;
	}
	
	/// <summary>
	/// The message callback is stored first, so even a failed or repeated start replaces the
	/// previous one.
	/// </summary>
	public void StartReader(OnReaderStarted onReaderStartedCallback, OnMessageRead onMessageReadCallback)
	{
		this.onMessageReadCallback = onMessageReadCallback;

		if(decoder == null)
		{
			onReaderStartedCallback(false);
			log.Error("DECODER IS NULL");
			return;
		}

		// Clearing any stale result keeps a code decoded before this call from being reported as
		// soon as Update runs again.
		decoder.ClearResult();

		// After PauseReader or StopReader both flags are false, so a restart also goes through the
		// coroutine; after a pause it reuses the existing texture instead of creating a new one.
		if(!started)
		{
			StartCoroutine(StartReaderRoutine(onReaderStartedCallback));
		}
		else if(ready && ReaderTexture != null && !ReaderTexture.isPlaying)
		{
			ReaderTexture.Play();
			if(onReaderStartedCallback != null)
			{
				onReaderStartedCallback(true);
			}
		}
		else
		{
			log.Warn("READER HAS ALREADY STARTED!");
			onReaderStartedCallback(true);
		}
	}
	
	/// <summary>
	/// The texture is only paused and kept, unlike StopReader, which stops it and sets it to null.
	/// </summary>
	public void PauseReader()
	{
		if(ReaderTexture != null)
		{
			ReaderTexture.Pause();
		}
		
		decoder.StopDecoding();
		
		started = false;
		ready = false;
	}
	
	public void StopReader()
	{
		if(ReaderTexture != null)
		{
			ReaderTexture.Stop();
			ReaderTexture = null;
		}
		
		decoder.StopDecoding();
		
		started = false;
		ready = false;
	}
	
	IEnumerator StartReaderRoutine(OnReaderStarted onReaderStartedCallback)
	{
		started = true;
		
		// On the web player platforms the camera cannot be used until the user grants permission,
		// so the coroutine waits for that request first.
		if(Application.platform== RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer)
		{
			log.Debug("waiting for webcame permissions");
			
			yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
		}
		
		try 
		{
			if(ReaderTexture == null)
			{
				WebCamDevice[] devices = WebCamTexture.devices;
				if(devices.Length <1)
				{
					throw new Exception("NO WEB CAM DEVICES");
				}
				
				string deviceName = string.Empty;
				// Picks the first camera that is not front facing; if every camera is front
				// facing, deviceName stays empty and device 0 is used instead.
				for(int i=0; i < devices.Length;i++)
				{
					if(!devices[i].isFrontFacing)
					{
						deviceName = devices[i].name;
						break;
					}
				}

				if(string.IsNullOrEmpty(deviceName))
				{
					deviceName = devices[0].name;
				}
				
				if(enableDesiredParameters)
				{
					ReaderTexture = new WebCamTexture(deviceName, desiredWidth, desiredHeight, desiredFPS);
				}
				else
				{
					ReaderTexture = new WebCamTexture(deviceName);
				}
			}
		} 
		catch (Exception e) 
		{
			// Any failure here leaves ReaderTexture null, which the check below turns into started
			// = false and a false callback.
			log.Warn("Unable to start camera: "+e);
		}
		
		if(ReaderTexture == null)
		{
			started = false;

			if(onReaderStartedCallback != null)
			{
				onReaderStartedCallback(false);
			}

			yield break;
		}
		
		log.Debug("starting up the web cam texture");
		
		ReaderTexture.Play();
		
		log.Debug("waiting for the qr code plugin to spin up");
		
		yield return StartCoroutine(decoder.StartDecoding(ReaderTexture));
		
		int width = ReaderTexture.width;
		int height = ReaderTexture.height;
		float startTime = Time.realtimeSinceStartup;
		
		// If the texture still reports 16 by 16 after decoding starts, the routine waits frame by
		// frame until either dimension changes or 3 seconds of real time pass; after the timeout
		// it marks the reader ready anyway.
		if(width == 16 && height == 16)
		{
			log.Debug("waiting for actual camera dimensions");
			
			while(ReaderTexture.width == width && ReaderTexture.height == height && Time.realtimeSinceStartup - startTime < 3f)
			{
				yield return null;
			}
		}
		
		ready = true;
		
		log.Info("ready");

		if(onReaderStartedCallback != null)
		{
			onReaderStartedCallback(true);
		}

		log.Debug("Web Cam Texture - width: "+ReaderTexture.width+" height: "+ReaderTexture.height);
		log.Debug("Video Rotation Angle: "+ReaderTexture.videoRotationAngle);
		log.Debug("Video Vertically Mirroed: "+ReaderTexture.videoVerticallyMirrored);

	}

	void Update()
	{
		if(ready && ReaderTexture != null && ReaderTexture.isPlaying)
		{
			//check if there is a new DecodeResult
			DecodeResult decodedResult = decoder.Result;
			
			// Only successful results are forwarded, and clearing the result afterwards keeps the
			// same code from firing the callback on every frame.
			if(decodedResult != null && decodedResult.Success)
			{
				if(onMessageReadCallback != null)
				{
					onMessageReadCallback(decodedResult.Text);
				}
				decoder.ClearResult();
			}
		}
	}
	
	void OnDestroy()
	{
		StopReader();
		ReaderTexture = null;
	}
}
