using System.Collections.Generic;
using System.Reflection;
using System.Text;
using CielaSpike.Unity.Barcode;
using UnityEngine;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Game.Tests
{
	// Joining a game: the host's invite goes out as QR codes written by QRCodeStreamWriter and
	// QRCodeGenerator, and comes back through QRCodeStreamReader on the other device.
	public class QRJoinTests
	{
		// The engine's camera never plays here, so the code's picture is read as the camera
		// decoder reads a frame: grey, rows counted from the bottom. The engine stand-in gives
		// src no way to read a texture back, so its pixels are taken from its field.
		private static string Scan(Texture2D texture)
		{
			int w = texture.width, h = texture.height;
			Color32[] pixels = (Color32[])typeof(Texture2D).GetField("pixels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(texture);
			byte[] grey = new byte[w * h];
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[y * w + x];
					grey[(h - 1 - y) * w + x] = (byte)((c.r * 299 + c.g * 587 + c.b * 114) / 1000);
				}
			}
			// read as the clean picture it is: ZXing's search for a code in a camera's frame misses
			// about one clean code in a hundred, which made the tests fail at random
			BarcodeReaderGeneric reader = new BarcodeReaderGeneric { Options = new DecodingOptions { PureBarcode = true, PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE } } };
			Result read = reader.Decode(new RGBLuminanceSource(grey, w, h, RGBLuminanceSource.BitmapFormat.Gray8));
			return read == null ? null : read.Text;
		}

		// Shows each packet as a code and scans it into a reader, as the two devices do.
		private static QRCodeStreamReader SendThroughCodes(int channel, string securityCode, string data)
		{
			QRCodeStreamWriter writer = new QRCodeStreamWriter(channel, securityCode);
			writer.Write(data);
			QRCodeGenerator generator = new QRCodeGenerator(QrCodeErrorCorrectionLevel.High);
			QRCodeStreamReader reader = new QRCodeStreamReader(channel, securityCode);
			foreach (QRCodePacket packet in writer.GeneratePackets())
			{
				Assert.Equal(QRCodeStreamReader.READ_STATUS.OK, reader.Read(Scan(generator.GetTexture(packet.QRData))));
			}
			Assert.Equal(QRCodeStreamReader.READER_STATUS.COMPLETE, reader.Status);
			return reader;
		}

		private static QRCodePacket[] Packets(int channel, string securityCode, string data)
		{
			QRCodeStreamWriter writer = new QRCodeStreamWriter(channel, securityCode);
			writer.Write(data);
			return writer.GeneratePackets();
		}

		// Letters that barely compress, so the data needs several codes.
		private static string RandomText(int seed, int length)
		{
			System.Random random = new System.Random(seed);
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < length; i++)
			{
				text.Append((char)('a' + random.Next(26)));
			}
			return text.ToString();
		}

		// The device that scanned a host's game code for position 2 starts the QR join game: its
		// lobby seats the signed-in player there, takes a saved army, and shows the player code that
		// the host scans, under the invite's security code; done, the device returns to the menu.
		[Fact]
		public void JoinTakesTheInvitedPositionAndAnswersWithThePlayerCode()
		{
			Account player = AccountTests.Player();
			string army = GameModelTests.SaveArmies(player)[0];
			string code = QRCodeStream.GetRandomSecurityCode();
			// what the join screen's confirmation does with the scanned invite
			ServerManager.WriteQRInviteData(new QRCodeScenarioInvite(new Scenario { scenarioID = "S001" }, 1, code).ToCompactData());
			GameModelTests.LaunchGame(player, ServerManager.QR_JOIN_SERVERNAME, ServerManager.QR_JOIN_SCENARIONAME, 1);
			ScenarioLobbyPositionModuleV7 positions = null;
			Assert.True(TestSetup.RunFramesUntil(() => (positions = MapBuilderTests.Find<ScenarioLobbyPositionModuleV7>()) != null
				&& positions.AllPlayerPositions.Length == 2 && positions.AllPlayerPositions[1].PlayerName == player.Username), "invited position not taken");

			QRCodeGeneratorModule playerCode = GameModelTests.ChooseArmy<QRCodeGeneratorModule>(army);
			QRCodeStreamReader reader = new QRCodeStreamReader(QRCODE_READER_MODE.SCANNING_PLAYER_CODE, code);
			UITexture shown = System.Array.Find(playerCode.GetComponentsInChildren<UITexture>(), t => t.enabled && t.mainTexture != null);
			while (reader.Status != QRCodeStreamReader.READER_STATUS.COMPLETE)
			{
				Assert.Equal(QRCodeStreamReader.READ_STATUS.OK, reader.Read(Scan((Texture2D)shown.mainTexture)));
				playerCode.ScannedCodeClicked();
			}

			QRCodeScenarioJoin join = QRCodeScenarioJoin.FromCompactData(reader.Data);
			Assert.Equal(1, join.PlayerPosition);
			Assert.Equal(player.Username, join.PlayerName);
			Assert.Equal(army, join.OptionalArmyMakeup.Value.uiRep.name);
			Assert.True(TestSetup.RunFramesUntil(() => MapBuilderTests.Find<MainMenuModuleV7>() != null, 10), "main menu not reached");
		}

		[Fact]
		public void ScenarioInviteReadsBackThroughQRCodes()
		{
			string code = QRCodeStream.GetRandomSecurityCode();
			QRCodeScenarioInvite invite = new QRCodeScenarioInvite(new Scenario { scenarioID = "S001|a b" }, 2, code);

			QRCodeStreamReader reader = SendThroughCodes(QRCODE_READER_MODE.SCANNING_GAME_CODE, code, invite.ToCompactData());

			QRCodeScenarioInvite back = QRCodeScenarioInvite.CreateFromCompactData(reader.Data);
			Assert.Equal(invite.ToCompactData(), back.ToCompactData());
			Assert.Equal(2, back.PlayerPosition);
		}

		[Fact]
		public void LongDataSplitAcrossPacketsComesBackWhole()
		{
			string text = RandomText(7, 1500);

			QRCodeStreamReader reader = SendThroughCodes(QRCODE_READER_MODE.SCANNING_GAME_RESULT_CODE, string.Empty, text);

			Assert.True(reader.RequiredPacketCount > 1);
			Assert.Equal(text, reader.Data);
		}

		[Fact]
		public void ReaderRefusesCodesNotMeantForIt()
		{
			QRCodePacket packet = Packets(QRCODE_READER_MODE.SCANNING_GAME_CODE, "K7Q", "invite")[0];

			Assert.Equal(QRCodeStreamReader.READ_STATUS.WRONG_CHANNEL, new QRCodeStreamReader(QRCODE_READER_MODE.SCANNING_PLAYER_CODE, "K7Q").Read(packet.QRData));
			Assert.Equal(QRCodeStreamReader.READ_STATUS.BAD_HASH, new QRCodeStreamReader(QRCODE_READER_MODE.SCANNING_GAME_CODE, "K7R").Read(packet.QRData));
			Assert.Equal(QRCodeStreamReader.READ_STATUS.ERROR, new QRCodeStreamReader(QRCODE_READER_MODE.SCANNING_GAME_CODE, "K7Q").Read("not a game code"));
		}

		[Fact]
		public void PacketsMustComeInOrderAndFromOneTransfer()
		{
			QRCodePacket[] first = Packets(1, string.Empty, RandomText(3, 1500));
			QRCodePacket[] other = Packets(1, string.Empty, RandomText(4, 3000));
			QRCodeStreamReader reader = new QRCodeStreamReader(1);

			Assert.Equal(QRCodeStreamReader.READ_STATUS.OUT_OF_ORDER, reader.Read(first[1].QRData));
			Assert.Equal(QRCodeStreamReader.READ_STATUS.OK, reader.Read(first[0].QRData));
			Assert.Equal(QRCodeStreamReader.READ_STATUS.BAD_SEQUENCE, reader.Read(other[1].QRData));
			Assert.Equal(QRCodeStreamReader.READER_STATUS.INCOMPLETE, reader.Status);
		}
	}
}
