namespace ComProg
{
	using System;

	/// <summary>
	/// Host side of the boot loader's packet protocol ( BootType "I" ), on AVRboot's serial helpers.
	///
	/// Every command is one packet, sent with SendPacketCheckPacket ( the adapter's loopback echoes
	/// it byte for byte ):
	///   [0] command  [1..3] address, low byte first  [4..5] count, low byte first
	///   [6..] count data bytes ( write commands only )  then CRC16 high, CRC16 low
	/// The CRC is UpdateCRC16 from 0 over every byte before it. A read command carries no data:
	/// its count is the number of bytes asked for.
	/// The loader answers one status byte after the packet: 0x00 Ok, 0x01 CRC error, 0x02 address
	/// refused ( inside its own boot area, the last BootSize bytes of the flash ), 0x03 unknown
	/// command; after Ok it sends the bytes the command returns.
	///   'S' signature ( 3 bytes )      'R' read flash ( count bytes from address )
	///   'P' load the page buffer at the page address with count bytes
	///   'W' write the page buffer to the page at address     'E' erase the page at address
	///   'B' busy ( 1 byte: 0 ready )   'A' enable the written pages for reading
	///   'I' EEPROM access init         'r' read EEPROM byte ( 1 )      'w' write EEPROM byte
	///   'f' read fuse ( address = index, 1 )   'F' write fuse ( index, 1 data byte )
	///   'l' read lock ( index, 1 )     'L' write lock ( index, 1 data byte ), answers the lock read back
	///   'X' self erase: the loader erases its boot area and the first application page, so it no
	///       longer starts after the next reset.
	/// A packet that fails ( echo, timeout, status other than Ok ) counts in ErrorCounter and is
	/// sent again, three times at most; a refused address is not sent again.
	/// </summary>
	class AVRIBoot : AVRboot
	{
		private const byte StatusOk_ = 0x00;
		private const byte StatusRefused_ = 0x02;

		private static int ErrorCounter_ = 0;
		private static byte[] BootReply_ = new byte[ 2048 ];
		private static long CodeCacheAddress_ = -1;

		public static int ErrorCounter()
		{
			return ErrorCounter_;
		}

		/// <summary>
		/// Sends one command and reads its status and ReplyLength_ answer bytes into BootReply_.
		/// Returns null when the loader answered Ok, otherwise an error text.
		/// </summary>
		private static string Transfer_( char Command_, uint Address_, byte[] Data_, int DataLength_, int ReplyLength_ )
		{
			string StatusBuff = null;
			int Attempt, i, Length, Count, CRC16;

			Length = 6 + DataLength_;
			for( Attempt = 0; Attempt < 3; Attempt++ )
			{
				BootPacket[ 0 ] = (byte)Command_;
				BootPacket[ 1 ] = (byte)Address_;
				BootPacket[ 2 ] = (byte)( Address_ >> 8 );
				BootPacket[ 3 ] = (byte)( Address_ >> 16 );
				Count = ( DataLength_ > 0 ) ? DataLength_ : ReplyLength_;
				BootPacket[ 4 ] = (byte)Count;
				BootPacket[ 5 ] = (byte)( Count >> 8 );
				if( DataLength_ > 0 ) Array.Copy( Data_, 0, BootPacket, 6, DataLength_ );
				CRC16 = 0;
				for( i = 0; i < Length; i++ ) CRC16 = UpdateCRC16( CRC16, BootPacket[ i ] );
				BootPacket[ Length ] = (byte)( CRC16 >> 8 );
				BootPacket[ Length + 1 ] = (byte)CRC16;

				StatusBuff = SendPacketCheckPacket( BootPacket, Length + 2 );
				if( StatusBuff == null )
				{
					StatusBuff = GetSerialPort(); // status
					if( StatusBuff.Length <= 5 )
					{
						if( Convert.ToByte( StatusBuff ) == StatusRefused_ ) return "Boot: Address Refused ( " + Address_.ToString() + " )";
						if( Convert.ToByte( StatusBuff ) != StatusOk_ ) StatusBuff = "Boot: Status Error ( " + StatusBuff + " )";
						else StatusBuff = null;
					}
					for( i = 0; ( StatusBuff == null ) && ( i < ReplyLength_ ); i++ )
					{
						StatusBuff = GetSerialPort();
						if( StatusBuff.Length > 5 ) break;
						BootReply_[ i ] = Convert.ToByte( StatusBuff );
						StatusBuff = null;
					}
				}
				if( StatusBuff == null ) return null;

				ErrorCounter_++;
				ComProgLowLeveLSPI.ClearSerialPort();
			}
			return "Boot Packet ( " + Command_ + " ): " + StatusBuff;
		}

		private static string ReadByte_( char Command_, uint Address_ )
		{
			string StatusBuff = Transfer_( Command_, Address_, null, 0, 1 );
			if( StatusBuff != null ) return StatusBuff;
			return BootReply_[ 0 ].ToString();
		}

		private static string WriteByte_( char Command_, uint Address_, byte Data_ )
		{
			CodeCacheAddress_ = -1;
			return Transfer_( Command_, Address_, new byte[] { Data_ }, 1, 0 );
		}

		private static string ReadyPolling_( int Timeout_ms_ )
		{
			string StatusBuff;
			DateTime Start = DateTime.Now;

			while( true )
			{
				StatusBuff = Transfer_( 'B', 0, null, 0, 1 );
				if( StatusBuff != null ) return StatusBuff;
				if( BootReply_[ 0 ] == 0 ) return null;
				if( ( DateTime.Now - Start ).TotalMilliseconds > Timeout_ms_ ) return "Boot: Busy ( timeout )";
				ComProgLowLeveLSPI.SPI_Delay_ms( 1 );
			}
		}

		public static string ChipDetect()
		{
			string StatusBuff;

			CodeCacheAddress_ = -1;
			StatusBuff = Transfer_( 'S', 0, null, 0, 3 );
			if( StatusBuff != null ) return StatusBuff;
			// The fourth byte stays 0, as the ISP signature's unused last byte under the chip
			// base's mask.
			return ( ( (uint)BootReply_[ 0 ] << 24 ) | ( (uint)BootReply_[ 1 ] << 16 ) | ( (uint)BootReply_[ 2 ] << 8 ) ).ToString( "X8" );
		}

		/// <summary>
		/// Reads the whole page of Code_Address_ once and answers the following bytes of that page
		/// from it.
		/// </summary>
		public static string ReadCode( uint Code_Address_ )
		{
			string StatusBuff;
			uint PageSize = ComProgExe.ChipCodePageSize;

			if( PageSize == 0 ) PageSize = 1;
			if( ( CodeCacheAddress_ < 0 ) || ( Code_Address_ < CodeCacheAddress_ ) || ( Code_Address_ >= CodeCacheAddress_ + PageSize ) )
			{
				CodeCacheAddress_ = -1;
				StatusBuff = Transfer_( 'R', Code_Address_ - Code_Address_ % PageSize, null, 0, (int)PageSize );
				if( StatusBuff != null ) return StatusBuff;
				CodeCacheAddress_ = Code_Address_ - Code_Address_ % PageSize;
			}
			return BootReply_[ Code_Address_ - CodeCacheAddress_ ].ToString();
		}

		public static string LoadCode_to_Page( uint Code_Address_, ref byte[] CodeData_ )
		{
			int i;
			byte[] Page = new byte[ ComProgExe.ChipCodePageSize ];

			CodeCacheAddress_ = -1;
			for( i = 0; i < Page.Length; i++ )
			{
				Page[ i ] = ( ( Code_Address_ + i ) < CodeData_.Length ) ? CodeData_[ Code_Address_ + i ] : (byte)0xFF;
			}
			return Transfer_( 'P', Code_Address_, Page, Page.Length, 0 );
		}

		public static string SendCommandWriteCodePage( int Code_Address_ )
		{
			CodeCacheAddress_ = -1;
			return Transfer_( 'W', (uint)Code_Address_, null, 0, 0 );
		}

		public static string CodeReadyPolling( int Timeout_ms_ )
		{
			return ReadyPolling_( Timeout_ms_ );
		}

		public static string SendCommandPageEnable()
		{
			return Transfer_( 'A', 0, null, 0, 0 );
		}

		public static string ClearCodePage( int Code_Address_ )
		{
			CodeCacheAddress_ = -1;
			return Transfer_( 'E', (uint)Code_Address_, null, 0, 0 );
		}

		public static string ReadWriteEEPROMinit()
		{
			return Transfer_( 'I', 0, null, 0, 0 );
		}

		public static string ReadEEPROMbyte( ref byte[] EEPROMData_, uint EEPROM_Address_ )
		{
			return ReadByte_( 'r', EEPROM_Address_ );
		}

		public static string WriteEEPROMbyte( uint EEPROM_Address_, byte Data_ )
		{
			return WriteByte_( 'w', EEPROM_Address_, Data_ );
		}

		public static string EEPROMreadyPolling( int Timeout_ms_ )
		{
			return ReadyPolling_( Timeout_ms_ );
		}

		public static string ReadFuseData( byte FuseIndex_ )
		{
			return ReadByte_( 'f', FuseIndex_ );
		}

		public static string WriteFuseData( byte FuseData_, byte FuseIndex_ )
		{
			return WriteByte_( 'F', FuseIndex_, FuseData_ );
		}

		public static string ReadLockData( int LockIndex_ )
		{
			return ReadByte_( 'l', (uint)LockIndex_ );
		}

		/// <summary>
		/// LockIndexData_ holds the lock index in its high byte and the value in its low byte.
		/// Returns the lock byte read back as decimal text.
		/// </summary>
		public static string WriteLockData( int LockIndexData_ )
		{
			string StatusBuff = Transfer_( 'L', (uint)( LockIndexData_ >> 8 ), new byte[] { (byte)LockIndexData_ }, 1, 1 );
			if( StatusBuff != null ) return StatusBuff;
			return BootReply_[ 0 ].ToString();
		}

		public static string SelfErase()
		{
			CodeCacheAddress_ = -1;
			return Transfer_( 'X', 0, null, 0, 0 );
		}
	}
}
