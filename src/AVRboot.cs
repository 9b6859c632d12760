/*
 * Drives an AVR serial bootloader over the serial port, building on the line-control helpers of
 * its base class. A connect sequence toggles reset and the boot-mode line, sends a sync byte, and
 * classifies the bootloader's reply, which sets BootType and BootSize. Fuse, lock, code and EEPROM
 * operations are then delegated to AVRIBoot one item or page at a time, and each reports failure
 * as a status string. A status string longer than five characters counts as an error, while
 * shorter strings carry a decimal byte value or "Ok". The static EEPROMinit_ flag makes sure
 * EEPROM init runs again after any connect, erase or code write.
 */
namespace ComProg
{
	using ComProg;
	using System;
	using System.Windows.Forms;

	class AVRboot : ComProgLowLeveLSPI
	{
		//============================
		
		internal static uint EEPROMstart = 0;
		internal static uint FuseStart	= 0;
		
		//============================
		
		protected const int ResponseErrorCode = 0;
		
		//============================
		
		protected static int BootSize = 0;
		
		/// <summary>
		/// Index of the first echoed byte that differed in SendPacketCheckPacket; the cast to byte
		/// wraps larger indexes, so index 300 is stored as 44.
		/// </summary>
		protected static byte PacketByteError = 0;
		
		/// <summary>
		/// Packet buffer; WriteCodePage allows a page of at most 2064 - 16 = 2048 bytes.
		/// </summary>
		protected static byte[] BootPacket = new byte[ 2064 ];
		
		/// <summary>
		/// True once AVRIBoot.ReadWriteEEPROMinit has succeeded; every connect, erase or code write
		/// clears it, so the next EEPROM access initialises again.
		/// </summary>
		static    bool      EEPROMinit_ = false;

		protected static string BootType = null;
		
		/// <summary>
		/// Counts calls to SendPacketCheckPacket, including calls that fail.
		/// </summary>
		protected static int SendPacketCounter_ = 0;
		
		public static int GetPacketCounter()
		{ // get debugging data
			return SendPacketCounter_;
		}

		public static int GetErrorCounter()
		{ // get debugging data
			return AVRIBoot.ErrorCounter();
		}
		
		/// <summary>
		/// Drives reset active through the base class and waits 30 ms before returning the
		/// base-class status, which is null on success.
		/// </summary>
		public static string ResetON()
		{ // Set Reset to ON
			string StatusBuff;

			StatusBuff = ComProgLowLeveLSPI.RESET_Set_State( true ); // SerialReefreshStatus ==> resetOn
			ComProgLowLeveLSPI.SPI_Delay_ms( 30 );
			return StatusBuff;
		}
		
		public static string ResetOFF()
		{ // Set Reset to OFF
			string StatusBuff;

			// The line is first set with true; only if that succeeds is it set with false, and the
			// second result is returned unwrapped.
			StatusBuff = ComProgLowLeveLSPI.RESET_Set_State( true ); // SerialReefreshStatus ==> resetOn
			ComProgLowLeveLSPI.SPI_Delay_ms( 100 ); // Wait after reset ...
			if( StatusBuff != null )
			{
				StatusBuff = "( RESET OFF ):" + Environment.NewLine + " " + StatusBuff;
			}
			else StatusBuff = ComProgLowLeveLSPI.RESET_Set_State( false ); // SerialReefreshStatus ==> resetOff
			return StatusBuff;
		}
		
		/// <summary>
		/// Runs the entry sequence: reset on, boot mode, TxD passive, then reset off and on again,
		/// clear the port, release reset, reapply the mode, wait 250 ms, send a sync byte that must
		/// be echoed, and read one reply byte. Each failing step jumps to Connect_Exit with its own
		/// label. A null return means connected.
		/// </summary>
		protected static string BootConnect()
		{
			string StatusBuff = null;
			byte ModeBootByte = 0;
			
			ComProgLowLeveLSPI.Line_Level_Init_State();
			EEPROMinit_ = false;
			
			ComProgForm.OutToTraceTextBox(" AVRboot: Connect ...");
			
			StatusBuff = ComProgLowLeveLSPI.RESET_Set_State( true ); // SerialReefreshStatus ==> resetOn
			if( StatusBuff != null )
			{
				StatusBuff = "( RESET1 ON ):" + Environment.NewLine + " " + StatusBuff; goto Connect_Exit;
			}
			
			ModeBootByte = ComProgPinConfigForm.GetBootMODE();
			StatusBuff = ComProgLowLeveLSPI.MODE_Set_State( ModeBootByte );
			if( StatusBuff != null )
			{
				StatusBuff = "( Boot MODE Set ):" + Environment.NewLine + " " + StatusBuff; goto Connect_Exit;
			}
			
			// for best control
			StatusBuff = ComProgLowLeveLSPI.TxD_Set_State( ComProgLowLeveLSPI.TxD_Level_Type.TxD_PassiveLevel ); // SerialReefreshStatus ==> TxD_Level_Type.TxD_PassiveLevel
			if( StatusBuff != null )
			{
				StatusBuff = "( Set TxD passive ):" + Environment.NewLine + " " + StatusBuff; goto Connect_Exit;
			}
			ComProgLowLeveLSPI.SPI_Delay_ms( 30 );
			
			StatusBuff = ComProgLowLeveLSPI.RESET_Set_State( false ); // SerialReefreshStatus ==> resetOff
			if( StatusBuff != null )
			{
				StatusBuff = "( RESET1 OFF ):" + Environment.NewLine + " " + StatusBuff; goto Connect_Exit;
			}
			ComProgLowLeveLSPI.SPI_Delay_ms( 100 ); // Wait before Reset
			
			StatusBuff = ComProgLowLeveLSPI.RESET_Set_State( true ); // SerialReefreshStatus ==> reset
			if( StatusBuff != null )
			{
				StatusBuff = "( RESET2 ON ):" + Environment.NewLine + " " + StatusBuff; goto Connect_Exit;
			}
			ComProgLowLeveLSPI.SPI_Delay_ms( 30 );
			
			// If clearing the port fails, the if block is skipped and the port's status goes
			// straight to Connect_Exit without a step label.
			StatusBuff = ComProgLowLeveLSPI.ClearSerialPort();
			if( StatusBuff == null )
			{
				StatusBuff = ComProgLowLeveLSPI.RESET_Set_State( false ); // SerialReefreshStatus ==> resetOff
				if( StatusBuff != null )
				{
					StatusBuff = "( RESET2 OFF ):" + Environment.NewLine + " " + StatusBuff; goto Connect_Exit;
				}
				
				StatusBuff = ComProgLowLeveLSPI.MODE_Set_State( ModeBootByte );
				if( StatusBuff != null )
				{
					StatusBuff = "( Boot MODE Set' ):" + Environment.NewLine + " " + StatusBuff; goto Connect_Exit;
				}
				
				ComProgLowLeveLSPI.SPI_Delay_ms( 250 ); // Wait for detect Boot mode
			
				StatusBuff = SendByteCheckByte( 0x80 ); // tune and set baud
				if( StatusBuff != null )
				{
					StatusBuff = "( Tuning ):" + Environment.NewLine + " " + StatusBuff; goto Connect_Exit;
				}
				
				// Reply strings longer than five characters are error texts; a byte value arrives
				// as at most three digits.
				StatusBuff = GetSerialPort(); // read optional
				if( StatusBuff.Length > 5 )
				{
					StatusBuff = "( Response ):" + Environment.NewLine + " " + StatusBuff; goto Connect_Exit;
				}
				
				// Only the description goes to the trace; the call's useful effect is setting
				// BootType and BootSize.
				StatusBuff = CheckBootResponseSetBootType( StatusBuff ); // Debug
				ComProgForm.OutToTraceTextBox(" AVRboot: Ok, Connected " + StatusBuff);
				return null;
			}
			
		// ------------------------------
			
		Connect_Exit:	return "AVRboot: Chip Connect " + StatusBuff;
		}
		
		public static string EraseBoot()
		{
			string StatusBuff = null;
			
			// -------------------- Erase in Corrupted FW memory if Auto ---- not use WinAVR
			
			StatusBuff = AVRIBoot.SelfErase(); // Erase Boot and irst Application Page ( i_Boot only )
			// Short non-null strings count as success and are returned as they are.
			if( ( StatusBuff != null )&& ( StatusBuff.Length > 5 ) ) return " AVRboot: Erase Boot Error" + Environment.NewLine + " " + StatusBuff;
			return StatusBuff;
		}
		
		/// <summary>
		/// Tries BootConnect up to three times, stopping at the first null status, and returns the
		/// last error if all three fail. When the chip is already marked connected, it goes
		/// straight to signature detection.
		/// </summary>
		public static string BootConnect_GetSignature( bool ChipConnected_ )
		{
			int iRemain;
			
			string StatusBuff = null;
			
			if( ChipConnected_ == false )
			{ // try Connect
				for( iRemain = 3; iRemain > 0; iRemain-- )
				{
					StatusBuff = BootConnect();
					if( StatusBuff == null )
					{
						break;
					}
				}
				if( StatusBuff != null )
				{
					return StatusBuff;
				}
			}
			
			// get signature bytes
			ComProgLowLeveLSPI.SPI_Delay_ms( 2 );
			return AVRIBoot.ChipDetect();
		}
		
		public static string ReadFuse( ref byte[] FuseData_ )
		{ // must by Connect !!!
			string StatusBuff;
			byte FuseIndex;
			
			// FuseIndex is a byte, so this loop handles at most 255 entries; each reply string is
			// parsed as a decimal byte, e.g. "226" becomes 226.
			for( FuseIndex = 0; FuseIndex < FuseData_.Length; FuseIndex++ )
			{
				StatusBuff = AVRIBoot.ReadFuseData( FuseIndex );
				if( ( StatusBuff != null )&& ( StatusBuff.Length > 5 ) ) return " AVRboot: Read Fuse Error ( " + FuseIndex.ToString() + Environment.NewLine + " ): " + StatusBuff;
				FuseData_[ FuseIndex ] = Convert.ToByte( StatusBuff );
			}
			
			return null;
		}
		
		public static string WriteFuse( ref byte[] FuseData_ )
		{ // must by Connect !!!
			string StatusBuff;
			byte FuseIndex;

			for( FuseIndex = 0; FuseIndex < FuseData_.Length; FuseIndex++ )
			{
				StatusBuff = AVRIBoot.WriteFuseData( FuseData_[ FuseIndex ], FuseIndex );
				// Waits twice the program's maximum write time after every fuse write, before the
				// result is checked.
				ComProgLowLeveLSPI.SPI_Delay_ms( ComProgExe.MaxWriteTimeout_ms * 2 );
				if( ( StatusBuff != null )&& ( StatusBuff.Length > 5 ) ) return " AVRboot: Write Fuse Error ( " + FuseIndex.ToString() + " ): " + StatusBuff;
			}
			return null;
		}
		
		public static string WriteLock( ref byte[] LockData_ )
		{ // must by Connect !!!
			string StatusBuff;
			int LockIndex;

			for( LockIndex = 0; LockIndex < LockData_.Length; LockIndex++ )
			{
				// Packs the index into the high byte and the value into the low byte; for example
				// index 1 with value 0xFC gives 0x1FC.
				StatusBuff = AVRIBoot.WriteLockData( ( LockIndex << 8 ) + LockData_[ LockIndex ] );
				ComProgLowLeveLSPI.SPI_Delay_ms( ComProgExe.MaxWriteTimeout_ms * 2 );
				if( ( StatusBuff != null )&& ( StatusBuff.Length > 5 ) ) return "AVRboot: Write Lock Error ( " + LockIndex.ToString() + " ): " + StatusBuff;
				LockData_[ LockIndex ] = Convert.ToByte( StatusBuff );
			}
			return null;
		}
		
		public static string ReadLock( ref byte[] LockData_ )
		{ // must by Connect !!!
			string StatusBuff;
			int LockIndex;

			for( LockIndex = 0; LockIndex < LockData_.Length; LockIndex++ )
			{
				StatusBuff = AVRIBoot.ReadLockData( LockIndex );
				if( ( StatusBuff != null )&& ( StatusBuff.Length > 5 ) ) return " AVRboot: Read Lock Error ( " + LockIndex.ToString() + " ): " + Environment.NewLine + StatusBuff;
				LockData_[ LockIndex ] = Convert.ToByte( StatusBuff );
			}
			return null;
		}
		
		public static string ReadCode( ref byte[] CodeData_, uint Code_Address_ )
		{ // must by Connect !!!
			string StatusBuff;

			// Reads a single byte, so CodeData_ must be long enough to index at Code_Address_.
			StatusBuff = AVRIBoot.ReadCode( Code_Address_ );
			if( StatusBuff.Length > 5 ) return "AVRboot: Code (" + Code_Address_.ToString() + ")" + Environment.NewLine + " " + StatusBuff;
			CodeData_[ Code_Address_ ] = Convert.ToByte( StatusBuff );
			return null;
		}
		
		/// <summary>
		/// Skips pages whose bytes are all 0xFF, or which lie past the end of CodeData_, and
		/// returns null for them. Otherwise it loads the page, issues the write at Code_Address_,
		/// polls for up to 1000 before re-enabling the page, and returns the first error in that
		/// order.
		/// </summary>
		public static string WriteCodePage( ref byte[] CodeData_, uint Code_Address_, ushort Code_PageSize_ )
		{ // must by Connect !!!
			string StatusBuff;
			int i;
			
			EEPROMinit_ = false;

			if( ( BootPacket.Length - 16 ) < Code_PageSize_ ) return "Write Code Page: Page Size > " + (BootPacket.Length - 16).ToString();

			for( i = 0; i < Code_PageSize_; i++ )
			{
				if( ( CodeData_.Length > ( Code_Address_ + i ) )&& ( CodeData_[ Code_Address_ + i ] != 0xFF ) )
				{
					break;
				}
			}
			// The loop finished without a break, so nothing needs programming. With a 128-byte
			// page of 0xFF, i reaches 128.
			if( i == Code_PageSize_ ) return null; // not write chnghed page
			
			StatusBuff = AVRIBoot.LoadCode_to_Page( Code_Address_, ref CodeData_ ); // by Chip Page Size
			if( StatusBuff != null ) return "Write Code Page: Load Code Page: " + StatusBuff;
			
			StatusBuff = AVRIBoot.SendCommandWriteCodePage( (int)Code_Address_ ); // + apage offser
			if( StatusBuff != null ) return "Write Code Page: " + StatusBuff;

			StatusBuff = AVRIBoot.CodeReadyPolling( 1000 );
			if( StatusBuff != null ) return "Polling: " + StatusBuff;
			
			StatusBuff = AVRIBoot.SendCommandPageEnable();
			if( StatusBuff != null ) return "Enable Code Page: " + StatusBuff;
			
			return StatusBuff;
		}
		
		/// <summary>
		/// Erases pages from address 0 up to ChipCodeSize - BootSize and stops at the first
		/// failure. For example, 32768 - 256 with 128-byte pages erases 254 pages.
		/// </summary>
		public static string ChipErase()
		{ // must Connect previous
			string StatusBuff = null;
			int EraseCount = 0;
			UInt32 Code_Address = 0;

			EEPROMinit_ = false;
			
			ComProgForm.ReadWriteVerifyProgressBar.Value = 0;
			while( ( Code_Address < ( ComProgExe.ChipCodeSize - BootSize ) ) )
			{
				StatusBuff = EraseCodePage( Code_Address ); // must Connect previous
				if( StatusBuff != null ) break;
				Code_Address += ComProgExe.ChipCodePageSize;
				EraseCount++;
				
				UInt32 b = Code_Address;
				// Scales the address to the bar range; address 1024, Maximum 100 and a code size
				// of 32768 give 1024 * 100 / 32768 = 3.
				b = b * (UInt32)(ComProgForm.ReadWriteVerifyProgressBar.Maximum) / ComProgExe.ChipCodeSize;
				ComProgForm.ReadWriteVerifyProgressBar.Value = (Int32)b;
			}
			ComProgForm.ReadWriteVerifyProgressBar.Value = 0;
			if( StatusBuff != null ) return " Chip Erase:" + StatusBuff;
			
			ComProgForm.OutToTraceTextBox(" AVRboot: Erased Pages = " + EraseCount.ToString() );
			return null;
		}
		
		/// <summary>
		/// Addresses inside the boot area are not erased; TxErr keeps "Boot Address", so the call
		/// returns " Code Page Erase: Boot Address". Below that area it clears the page, polls for
		/// readiness, then re-enables the page.
		/// </summary>
		public static string EraseCodePage( UInt32 CodeAddress_ )
		{
		    string TxErr = "Boot Address";
		    
		    EEPROMinit_ = false;
		    
		    if( CodeAddress_ < ( ComProgExe.ChipCodeSize - BootSize ) )
		    {
    		    TxErr = AVRIBoot.ClearCodePage( (int)CodeAddress_ );
    		    if( TxErr != null )
    		    	goto Page_Erase_Exit;
    		    
    		    TxErr = AVRIBoot.CodeReadyPolling( 1000 );
    		    if( TxErr != null )
    		    	goto Page_Erase_Exit;
		    }
		    
		    if( TxErr == null )
		    	TxErr = AVRIBoot.SendCommandPageEnable();
		Page_Erase_Exit:
		    if( TxErr != null )
		    	return " Code Page Erase: " + TxErr;
		    
		    return null;
		}
		
		/// <summary>
		/// Initialises EEPROM access once per EEPROMinit_ cycle, then reads one byte. The reply
		/// string is parsed into EEPROMData_ at the same address, so the array must cover that
		/// index.
		/// </summary>
		public static string ReadEEPROM( ref byte[] EEPROMData_, UInt32 EEPROM_Address_ )
		{ // must by Connect !!!
			string StatusBuff = null;

			if( EEPROMinit_ == false )
			{
				StatusBuff = AVRIBoot.ReadWriteEEPROMinit();
			}

			if( StatusBuff == null )
			{
				EEPROMinit_ = true;

				StatusBuff = AVRIBoot.ReadEEPROMbyte( ref EEPROMData_, EEPROM_Address_ );
			}
			else return "AVRboot: Read EEPROM ( init ) Error:" + Environment.NewLine + " " + StatusBuff;

			if( StatusBuff.Length > 5 ) return "AVRboot: EEPROM ( " + EEPROM_Address_.ToString() + " ): " + StatusBuff;
			EEPROMData_[ EEPROM_Address_ ] = Convert.ToByte( StatusBuff );
			return null;
		}
		
		/// <summary>
		/// Writes the byte stored at EEPROMaddress_ in the array, then polls for up to 1000 until
		/// the EEPROM reports ready. The init step is shared with ReadEEPROM through EEPROMinit_.
		/// </summary>
		public static string WriteEEPROM( UInt32 EEPROMaddress_, ref byte[] EEPROMdata_ )
		{ // must by Connect !!!
			string StatusBuff = null;

			if( EEPROMinit_ == false )
			{
				StatusBuff = AVRIBoot.ReadWriteEEPROMinit();
			}

			if( StatusBuff == null )
			{
				EEPROMinit_ = true;
				StatusBuff = AVRIBoot.WriteEEPROMbyte( EEPROMaddress_, EEPROMdata_[ EEPROMaddress_ ] );
			}
			else return "AVRboot: Write EEPROM ( init ): " + StatusBuff;
			if( StatusBuff != null ) return "AVRboot: Write EEPROM ( " + EEPROMaddress_.ToString() + " ): " + StatusBuff;

			// timeout and wait
			StatusBuff = AVRIBoot.EEPROMreadyPolling( 1000 );
			if( StatusBuff != null ) return "AVRboot: Write EEPROM ( Polling ): " + StatusBuff;
			
			return null;
		}
		
		/// <summary>
		/// Sends a packet and checks that the same bytes come back. Any bytes already waiting, up
		/// to Length_, are drained first so an old echo cannot be compared.
		/// </summary>
		protected static string SendPacketCheckPacket( byte[] PacketData_, int Length_ )
		{
			byte[] InBuff1;
			byte[] InBuff2;
			
			int iToRead;
			int i;
			long ElapsedTicks = 0;
			
			long StartTicks = 0;
			
			if( PacketData_.Length < Length_ ) return "Send Packet: Length Error"; // check array size

			SendPacketCounter_++; // for debugging
			
			StartTicks = System.DateTime.Now.Ticks;
			InBuff1 = new byte[Length_];
			InBuff2 = new byte[Length_];
			
			//  read old from input buffer
			iToRead = ComProgForm.refComProgSerialPort.BytesToRead;

			if( iToRead > Length_ ) iToRead = Length_;
			if( iToRead > 0 ) ComProgForm.refComProgSerialPort.Read( InBuff1, 0, iToRead ); // from input buffer

			//  write programming packet
			iToRead = 0;
			// Up to 20 write attempts 2 ms apart; after 20 failures the counter ends at 21, which
			// triggers the error below.
			while( iToRead++ < 20 )
			{
				try
				{
					ComProgForm.refComProgSerialPort.Write( PacketData_, 0, Length_ );
				}
				catch
				{
					ComProgLowLeveLSPI.SPI_Delay_ms( 2 );
					continue;
				}
				break;
			}
			if( iToRead > 20 ) return "Send Packet: Write COM - ERROR";
			
			//  wait Length_ bytes in input buffer
			i = 0;
			iToRead = 0;
			// DateTime ticks are 100 ns, so 100000000 ticks is a 10-second limit. Each pass reads
			// only the bytes still missing, so InBuff2 never overflows.
			while( ElapsedTicks < 100000000L )
			{
				i = 0;
				try
				{
					i = ComProgForm.refComProgSerialPort.BytesToRead;
					if( ( i + iToRead ) > Length_ ) i = Length_ - iToRead;
					if( i > 0 ) i = ComProgForm.refComProgSerialPort.Read( InBuff2, iToRead, i ); // from input buffer
				}
				catch( Exception e )
				{
					// Port read timeouts are ignored and the loop keeps polling until the
					// deadline.
					if( !( e is TimeoutException ) )
			            return "Send Packet: Read COM - ERROR";
				}
				iToRead += i;
				if( iToRead >= Length_ )
					break;
				
				ElapsedTicks = System.DateTime.Now.Ticks;
				ElapsedTicks -= StartTicks;
			}
			// Compared only if all Length_ bytes arrived in time; the first differing index is
			// kept in PacketByteError.
			if( ElapsedTicks < 100000000L )
			{
				for( i = 0;i < Length_; i++ )
				{
					if( InBuff2[i] != PacketData_[i] )
					{
						PacketByteError = (byte)i;
						return "Check Packet: Data Error";
					}
				}
			}
			else return "Check Packet: Read COM - ERROR ( timeout )";
			
			return null; // Ok
		}
		
		protected static string SendByteCheckByte( byte Data_ )
		{
			string RxErr;
			
			RxErr = PutSerialPort( Data_ );
			if( RxErr.Length > 5 )
			{
				return "Send Byte: " + RxErr;
			}
			
			RxErr = GetSerialPort();
			if( RxErr.Length > 5 )
			{
				if( RxErr == "timeout" )
				{
					return "Check Byte: Loopback ( timeout ) - Error";
				}
				else return "Check Byte: " + RxErr;
			}
			
			if( RxErr != Data_.ToString() )
			{
				return "Check Byte: Loopback ( data ) - Error";
			}
			
			return null; // Ok
		}
		
		/// <summary>
		/// Polls for one byte for up to 10 seconds and returns it as a decimal string, so 0x80
		/// becomes "128". Read timeouts are retried; other exceptions, and the deadline, return the
		/// error text.
		/// </summary>
		protected static string GetSerialPort()
		{
			int iToRead = 0;
			byte[] InBuff = new byte[1];
			long ElapsedTicks = 0;
			
			long StartTicks = 0;
			StartTicks = System.DateTime.Now.Ticks;
			
			InBuff[0] = (byte)(0x00);
			
			while( ElapsedTicks < 100000000L )
			{
				try
				{
					iToRead = ComProgForm.refComProgSerialPort.Read( InBuff, 0, 1 ); // from input buffer
				}
				catch( Exception e )
				{
					if( !( e is TimeoutException ) )
					{
			            return "Read COM - ERROR";
					}
				}
				if( iToRead == 1 )
				{
					return Convert.ToString( InBuff[0] );
				}
				
				ElapsedTicks = System.DateTime.Now.Ticks;
				ElapsedTicks -= StartTicks;
			}
			return "Read COM - ERROR";
		}
		
		/// <summary>
		/// Returns "Ok", which is shorter than the five-character error threshold, or an error text
		/// after 20 failed attempts 2 ms apart.
		/// </summary>
		protected static string PutSerialPort( byte Data_ )
		{
			int  PutRetryCount = 0;
			byte[] OutBuff = new byte[1];

			OutBuff[0] = Data_;
			while( PutRetryCount++ < 20 )
			{
				try
				{
					ComProgForm.refComProgSerialPort.Write( OutBuff, 0, 1 );
					return "Ok";
				}
				catch( Exception )
				{
					ComProgLowLeveLSPI.SPI_Delay_ms( 2 );
					continue;
				}
			}
			return "Write COM - ERROR";
		}
		
		/// <summary>
		/// Processes one byte MSB-first with polynomial 0x1021. Bits shifted past bit 15 stay in
		/// the int, and the low 16 bits hold the running CRC.
		/// </summary>
		public static int UpdateCRC16( int CRC16_, byte Data_ )
		{ // becde calc CRC
			int i = 8;

			CRC16_ = CRC16_ ^ (Data_ << 8);
			while( i-- != 0)
			{
				if( ( CRC16_ & 0x8000 ) != 0)
				{
					CRC16_ = CRC16_ << 1;
					CRC16_ = CRC16_ ^ 0x1021;
				}
				else CRC16_ = (CRC16_ << 1);
			}
			return CRC16_;
		}
		
		private static string CheckBootResponseSetBootType( string Response_ )
		{
			string Response = null;

			// Twelve reply values are recognised; each sets BootType "I" and BootSize 256. The
			// second switch then appends the matching percentage, e.g. "178" gives "Boot 1.0 (
			// Timeout 16% )".
			switch( Response_ )
			{
				case "8":
				case "178":
				case "92":
				
				case "6":
				case "176":
				case "90":
				
				case "4":
				case "174":
				case "88":
				
				case "2":
				case "172":
				case "86":
					
					Response = "Boot 1.0 ( Timeout ";
					BootType = "I";
					BootSize = 256;
					break;
			}
			
			if( Response != null )
			{
				switch( Response_ )
				{
					case "238":
						Response += "--% )"; break;

					case "8":
						Response += "8% )"; break;
					case "178":
						Response += "16% )"; break;
					case "92":
						Response += "24% )"; break;

					case "6":
						Response += "32% )"; break;
					case "176":
						Response += "40% )"; break;
					case "90":
						Response += "48% )"; break;

					case "4":
						Response += "56% )"; break;
					case "174":
						Response += "64% )"; break;
					case "88":
						Response += "72% )"; break;

					case "2":
						Response += "80% )"; break;
					case "172":
						Response += "88% )"; break;
					case "86":
						Response += "96% )"; break;

				}
			}
			// An unrecognised reply sets BootType "?" and leaves BootSize unchanged.
			if( Response == null )
			{
				Response = "Unknown Boot"; BootType = "?";
			}
			
			return Response;
		}
	}
}
