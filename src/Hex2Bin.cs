using System;
using System.Windows.Forms;

namespace ComProg {
	/// <summary>
	/// Parses Intel hex text into a flat binary image and back; every method returns null on
	/// success or an error text.
	/// </summary>
	class Hex2Bin {
	

		public static string Convert(ref uint Length_, ref byte[] inHexData_, ref byte[] OutBinData_, uint StartOffset_ ) {
			bool[] nullVolatileFlags_ = null;
			return Convert(ref Length_, ref inHexData_, ref OutBinData_, StartOffset_ , ref nullVolatileFlags_);
		}

		/// <summary>
		/// Output bytes below StartOffset_ or past the end of OutBinData_ are dropped; Length_ ends
		/// as one past the last data address of the last data record, relative to StartOffset_.
		/// </summary>
		public static string Convert(ref uint Length_, ref byte[] inHexData_, ref byte[] OutBinData_, uint StartOffset_, ref bool[] VolatileFlags_) {

			int inHexDataLength = 0;
			int k, OutBinDataLength;

			int CheckSum = 0;
			int RecordPosition = 0;
			int hex2bin = 0;
			int RecordLength = 0;
			int temp16 = 0;
			int DataCount = 0;
			int HexMode = 0;
			uint bin32 = 0;
			uint base32 = 0;
			
			Length_ = 0;
			inHexDataLength = inHexData_.Length;
			OutBinDataLength = OutBinData_.Length;
			
			for (k = 0; k < inHexDataLength; k++) {

				// Only positions after the colon are hex digits; mixed case is accepted because
				// bit 5 is cleared before the letter test.
				if ( RecordPosition != 0) {
					


						hex2bin = inHexData_[k];

						if (hex2bin >= '0' && hex2bin <= '9') {

							hex2bin &= 0x0f;

						} else {

							hex2bin &= 0x00df;

							if (hex2bin >= 'A' && hex2bin <= 'F') {

								// After clearing bit 5, 'A' is 0x41, and 0x41 minus 0x37 gives 10.
								hex2bin -= 0x37;

							} else {

								 return ( " Hex Convert Error: " + RecordPosition.ToString());

							}

						}

				}

 



				switch (RecordPosition) {
						
					case 0:	// : 

						RecordLength = 0;
						if (inHexData_[k] != ':') {

							// Any character before a colon, such as a line break, is skipped by
							// holding the state at zero.
							RecordPosition --;
							
						}
						break;


					case 1:
					case 2:

						RecordLength *= 16;
						RecordLength += hex2bin;
						DataCount = RecordLength; // capture byte count
						break;

					case 3:
					case 4:
					case 5:
					case 6: // Address

						temp16 *= 16;
						temp16 += hex2bin;
						break;

					case 7: // Hex Mode

						HexMode = hex2bin * 16;
						break;

					case 8:

						HexMode += hex2bin; 
						// The checksum starts with the count, type and both address bytes; data
						// bytes and the checksum byte are added later.
						CheckSum = RecordLength + HexMode + (temp16 & 0xff) + ((temp16 >> 8) & 0xff);

						if ( HexMode == 0) {

								// A data record's address is added to the base set by the last
								// 02 or 04 record.
								bin32 = base32 + (uint) ( temp16 & 0xffff );

						}

						temp16 = 0;

						if (RecordLength == 0) {

							// A record with no data skips straight to the checksum digits.
							RecordPosition = 10;

						}

						break;



					case 9:
					case 10:
						switch (HexMode) {
							case 0: // hex 00 - Data

								if (bin32 >= StartOffset_) {

									if ( (bin32 - StartOffset_) < OutBinDataLength) {

										// Each data byte is built from two digits by shifting the
										// earlier nibble up, so the target byte must start at its
										// final state only after both digits arrive.
										OutBinData_[bin32 - StartOffset_] <<= 4;
										OutBinData_[bin32 - StartOffset_] |= (byte) hex2bin;
										if (VolatileFlags_ != null) {
											VolatileFlags_[bin32 - StartOffset_] = true;
										}
									}

								}
								break;

							case 2: // hex 02 - Extended Segment Address
							case 4: // hex 04 - Extended Linear Address

								// Only two-byte address records are accepted; their value is
								// collected into temp16 for use at the checksum.
								if (RecordLength == 2) {

									temp16 *= 16;
									temp16 += hex2bin;
									break;

								}

								return (" Hex Convert Error: Hex Mode = " + HexMode.ToString() );

							case 3: // hex 03 - Start Segment Address
							case 5: // hex 05 - Start Linear Address

								// The start address means nothing to a programmer; its bytes only
								// count in the checksum.
								break;

							default:
								return (" Hex Convert Error: Hex Mode = " + HexMode.ToString()); // end upon error
						}



						if ( RecordPosition == 9) {

							// After the high digit, hex2bin holds the nibble times 16 so the
							// checksum gets the full byte value over both digits.
							hex2bin <<= 4;

						} else {

							if ( HexMode == 0) { // 00 - Data
								bin32 ++;	// Byte Address
							}


							DataCount--;		// Byte count
							if ( DataCount > 0 ) {

								// Stepping back two positions reads the next data byte; with
								// DataCount at zero the parser moves on to the checksum.
								RecordPosition -= 2;

							}

						}

						CheckSum += hex2bin;
						break;

					case 11:

						CheckSum +=  hex2bin * 16;
						break;

					case 12:

						// The sum of all record bytes including the checksum must be 0 modulo 256.
						if ( ( (CheckSum + hex2bin) & 0xff) != 0) {
	
							return (" Hex Convert Error: CheckSum"); // end upon record error
						}

						if (HexMode == 2 && RecordLength == 2) {

							// Segment record example: 1000 gives 1000 times 16, 0x10000, as the
							// base of the data records that follow.
							base32 = ((uint)temp16 * 16);

						} else if (HexMode == 4 && RecordLength == 2) {

							// Linear record example: 0001 sets the upper half, so the next data at
							// 0x0000 lands at 0x10000.
							base32 = (uint)temp16 * 0x10000;

						} else if (HexMode == 1) { // EOF
							return null;
						}  else if (bin32 >= StartOffset_) {
							
						   Length_ = bin32 - StartOffset_;
						}

				
						// Set to -1 so the increment below returns the state to 0, waiting for the
						// next colon.
						RecordPosition = -1; // restart at the next record
						break;




					default:

						return (" Hex Convert Error: Mode = " + RecordPosition.ToString()); // end upon error

				}

				
				RecordPosition++;

			}


			return null;
		}


		
		static string Byte2Hex (byte inBinData_) {

			return (inBinData_ >> 4).ToString("X1") + (inBinData_ & 0xf).ToString("X1");
			
		}
		/// <summary>
		/// Writes 16-byte data records from Offset_, preceded by a linear address record for zero
		/// and by a new one at each 64 KB boundary; only the low 16 bits of the address reach each
		/// data record.
		/// </summary>
		public static string ReverseConvert( ref byte[] inBinData_, int Offset_, bool finalise_) {

			string TempString_;

			string outHexData_ = ":020000040000FA" + Environment.NewLine;

			int k = 0;
			int upper_ = 0;
			while (k < inBinData_.Length) {
				TempString_ = null;
				int j;

				int checksum_ = 0;

				if ( (k + Offset_) >> 16 != upper_) {

					upper_ = (k + Offset_) >> 16;
					outHexData_ += ":02000004" + upper_.ToString("X4") + Byte2Hex ( (byte) -(6 + (upper_ >> 8) + upper_)) + Environment.NewLine;

				}

				 for ( j = 0; j < 16; j++) {

					 if ( ( (k + j)) >= inBinData_.Length) {

						break;

					 }

					 checksum_ += inBinData_[k + j];
					 TempString_ += Byte2Hex ( inBinData_[k + j]);

				 }

				 // The checksum covers the byte count, both address bytes, the type and the data;
				 // casting its negation to a byte makes the total sum 0 modulo 256.
				 checksum_ += j;
				 
				 // Example: address 0x1234 adds 0x12 and 0x1234; only the low byte survives the
				 // final cast, so the carry does not matter.
				 checksum_ += (k + Offset_ >> 8) + (k + Offset_);

				 TempString_ = ((k + Offset_) & 0xffff).ToString("X4") + "00" + TempString_;

				 TempString_ =  ":" + Byte2Hex ((byte) j) + TempString_;

				 TempString_ = TempString_ + Byte2Hex ( (byte) -checksum_) + Environment.NewLine;

				 k += j;

				 outHexData_ += TempString_;

			}

			if (finalise_) {
				// The end-of-file record is left off when more text is to be appended.
				outHexData_ += ":00000001FF" + Environment.NewLine;
			}

			return outHexData_;

		}







	}






}
