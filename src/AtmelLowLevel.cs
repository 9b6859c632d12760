/*
 * Drives the in-system programming of two chip families through the static serial helpers of
 * ComProgLowLeveLSPI. Every operation first calls Line_Level_Init_State, then clocks out a
 * four-byte frame with SendByteSPI or SendDataByte, checking each result as it goes. A result
 * longer than five characters is treated as error text and returned with an operation label. A
 * shorter one is a reply and is parsed as a decimal number where the value is needed. Most
 * operations close with Finalise_Action and return null on success; read operations return the
 * reply string or a hex signature instead. AtmelLowlevelType, set by the connect routine, is the
 * only shared state.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;

namespace ComProg {
	/// <summary>
	/// All members are static, and every helper call is written out with the ComProgLowLeveLSPI
	/// prefix, so no instance of this class is needed.
	/// </summary>
	class AtmelLowLevel : ComProgLowLeveLSPI {


		/// <summary>
		/// Reset to null on each connect attempt and set to "AT89" only when the AT89 reply pattern
		/// is seen. It stays null after a normal sync, so a stale value never survives a new
		/// connect.
		/// </summary>
		public static string AtmelLowlevelType;
		/// <summary>
		/// Returns null once a sync frame matches within 32 attempts. Otherwise it returns error
		/// text, either from a failing helper or the final "STOP" message after two reset rounds.
		/// </summary>
		public static string AVR_ISP_Connect_to_Chip(){

            byte[] rdSig = new byte[3];

			string r1;

			byte resetbyte;
			// Counts the four-byte frames tried within one reset round; it is cleared at the start
			// of each round.
			byte SyncAttempts = 0;
			
			ComProgLowLeveLSPI.Line_Level_Init_State ();

			// Allows two reset rounds. The first failed round drops this to 1 and retries, and the
			// second failed round reports STOP.
			resetbyte = 2;

			AtmelLowlevelType = null;

			do {

				SyncAttempts = 0;

				// Any failure to assert reset ends the whole connect immediately; no retry
				// follows.
				r1 = ComProgLowLeveLSPI.DirectResetON();

		        if (r1 != null) { 
				    return ("Connect to Chip:" + r1 );
			    } 
			
			    // give it time to fuly reset
			    ComProgLowLeveLSPI.SPI_Delay_ms (20);

                // Each pass sends 0xac, 0x53, 0xff, 0x53 and keeps the replies to the last three
                // bytes in rdSig.
                do {

				    r1 = ComProgLowLeveLSPI.SendByteSPI(0xac);
				    if (r1.Length > 5) { 
					   return ("Connect to Chip: " + r1 );
				    }

				    r1 = ComProgLowLeveLSPI.SendDataByte(0x53);
				    if (r1.Length > 5) { 
					   return ("Connect to Chip: " + r1 );
				    }
				    // Convert.ToByte parses the short reply as decimal text; a value above 255
				    // would throw rather than be clipped.
				    rdSig[0] = System.Convert.ToByte(r1);

				    r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
				    if (r1.Length > 5) { 
					   return ("Connect to Chip: " + r1 );
				    }
				    rdSig[1] =  System.Convert.ToByte(r1);

                    r1 = ComProgLowLeveLSPI.SendDataByte(0x53);
				    if (r1.Length > 5) { 
					   return ("Connect to Chip: " + r1 );
				    }
				    rdSig[2] =  System.Convert.ToByte(r1);

				    // Counted before the match checks, so a match on the first frame leaves the
				    // counter at 1.
				    SyncAttempts++;
					
					rdSig[0] |= 0x01; // silence nag from device datasheet showing de-assretion low

					// Sync means the reply to the third byte equals 0x53, the value sent as the
					// second byte one byte earlier. AtmelLowlevelType is left null on this path.
					if (rdSig[1] == 0x53) {

						break;

					}

                    // Because bit 0 of rdSig[0] was just forced on, a first reply of 0xfe also
                    // passes this test.
                    if (rdSig[0] == 0xff && rdSig[1] == 0xff && rdSig[2] == 0x69) {

                        AtmelLowlevelType = "AT89";
                        break;

                    }

                    //else: no sync

					r1 = ComProgLowLeveLSPI.SendClock();

					// SendClock runs only between failed frames; an error from it aborts the
					// connect.
					if (r1 != null) { 
					   return ("Connect to Chip: " + r1 );
				    } 


				} while  (SyncAttempts <= 32);


				// Runs after both a match and an exhausted loop, so the output line is lowered
				// before any return.
				r1 = Finalise_Action();
				if (r1 != null) { 
					return ("Connect to Chip: " + r1 );
				}

                // Success is judged by the counter, not by which exit left the loop. With the loop
                // condition `<= 32`, only a match within the first 32 frames returns null.
                if (SyncAttempts <= 32) {
                    return null;
                }

				// Worked trace: with no sync at all, round one ends at SyncAttempts 33 and
				// resetbyte 2, which becomes 1, and reset is released. Round two ends the same way
				// and returns "Connect to Chip(1,33), STOP".
				if (resetbyte > 1) {

					resetbyte--;

					r1 = ComProgLowLeveLSPI.DirectResetOFF(100);

				} else {

					// Reached on the second failed round, so the text always shows resetbyte 1 and
					// SyncAttempts 33.
					return ("Connect to Chip(" + resetbyte.ToString() + "," + SyncAttempts.ToString() + "), STOP" );

				}





			} while (r1 == null);


            // Reached only when DirectResetOFF reports an error, which ends the outer loop.
            return ("Connect to Chip: " + r1 );


		}


		/// <summary>
		/// Reads four bytes with four frames of the form 0x28, index, 0, 0xff, with the index 0 to
		/// 3 in the second byte. Each reply is shifted in so the first is most significant.
		/// Example: replies 18, 52, 86 and 120 build 0x12345678, returned as "12345678".
		/// </summary>
		public static string AT89_ISP_Get_Signature(){

            uint rdSig32 = 0;

			string r1;

			ComProgLowLeveLSPI.Line_Level_Init_State();

            r1 = ComProgLowLeveLSPI.SendByteSPI(0x28);
			if (r1.Length > 5) { 
				return ("Get Signature(00): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(0);
			if (r1.Length > 5) { 
				return ("Get Signature(01): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(0);
			if (r1.Length > 5) { 
				return ("Get Signature(02): " + r1 );
			}
		

			r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("Get Signature(03): " + r1 );
			}
			// The first reply sets the value outright; each later one is added after a left shift
			// of eight bits.
			rdSig32 = System.Convert.ToUInt32(r1);




            r1 = ComProgLowLeveLSPI.SendByteSPI(0x28);
			if (r1.Length > 5) { 
				return ("Get ignature(10): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(1);
			if (r1.Length > 5) { 
				return ("Get Signature(11): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(0);
			if (r1.Length > 5) { 
				return ("Get Signature(12): " + r1 );
			}
		

			r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("Get Signature(13): " + r1 );
			}
			rdSig32 <<= 8;
			rdSig32 += System.Convert.ToUInt32(r1);


            r1 = ComProgLowLeveLSPI.SendByteSPI(0x28);
			if (r1.Length > 5) { 
				return ("Get Signature(20): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(2);
			if (r1.Length > 5) { 
				return ("Get Signature(21): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(0);
			if (r1.Length > 5) { 
				return ("Get Signature(22): " + r1 );
			}
		

			r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("Get Signature(23): " + r1 );
			}
			rdSig32 <<= 8;
			rdSig32 += System.Convert.ToUInt32(r1);


            r1 = ComProgLowLeveLSPI.SendByteSPI(0x28);
			if (r1.Length > 5) { 
				return ("Get Signature(30): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(3);
			if (r1.Length > 5) { 
				return ("Get Signature(31): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(0);
			if (r1.Length > 5) { 
				return ("Get Signature(32): " + r1 );
			}
		

			r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("Get Signature(33): " + r1 );
			}
			rdSig32 <<= 8;
			rdSig32 += System.Convert.ToUInt32(r1);


            

			r1 = Finalise_Action();
			if (r1 != null) { 
				return ("Get Signature: " + r1);
			}


			// A successful result is always eight hex digits, while errors start with "Get
			// Signature" (or "Get ignature" for the second frame). This lets a caller tell the two
			// apart by content.
			return rdSig32.ToString("X8");



		}

        /// <summary>
        /// Same scheme as AT89_ISP_Get_Signature, but the frame is 0x30, 0, index, 0xff, so the
        /// index 0 to 3 travels in the third byte.
        /// </summary>
        public static string AVR_ISP_Get_Signature()
        {

            uint rdSig32 = 0;

            string r1;

            ComProgLowLeveLSPI.Line_Level_Init_State();

            r1 = ComProgLowLeveLSPI.SendByteSPI(0x30);
            if (r1.Length > 5)
            {
                return ("Get Signature(00): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(0);
            if (r1.Length > 5)
            {
                return ("Get Signature(01): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(0);
            if (r1.Length > 5)
            {
                return ("Get Signature(02): " + r1);
            }


            r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
            if (r1.Length > 5)
            {
                return ("Get Signature(03): " + r1);
            }
            rdSig32 = System.Convert.ToUInt32(r1);




            r1 = ComProgLowLeveLSPI.SendByteSPI(0x30);
            if (r1.Length > 5)
            {
                return ("Get Signature(10): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(0);
            if (r1.Length > 5)
            {
                return ("Get Signature(11): " + r1);
            }


            r1 = ComProgLowLeveLSPI.SendByteSPI(1);
            if (r1.Length > 5)
            {
                return ("Get Signature(12): " + r1);
            }


            r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
            if (r1.Length > 5)
            {
                return ("Get Signature(13): " + r1);
            }
            rdSig32 <<= 8;
            rdSig32 += System.Convert.ToUInt32(r1);


            r1 = ComProgLowLeveLSPI.SendByteSPI(0x30);
            if (r1.Length > 5)
            {
                return ("Get Signature(20): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(0);
            if (r1.Length > 5)
            {
                return ("Get Signature(21): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(2);
            if (r1.Length > 5)
            {
                return ("Get Signature(22): " + r1);
            }


            r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
            if (r1.Length > 5)
            {
                return ("Get Signature(23): " + r1);
            }
            rdSig32 <<= 8;
            rdSig32 += System.Convert.ToUInt32(r1);


            r1 = ComProgLowLeveLSPI.SendByteSPI(0x30);
            if (r1.Length > 5)
            {
                return ("Get Signature(30): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(0);
            if (r1.Length > 5)
            {
                return ("Get Signature(31): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(3);
            if (r1.Length > 5)
            {
                return ("Get Signature(32): " + r1);
            }


            r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
            if (r1.Length > 5)
            {
                return ("Get Signature(33): " + r1);
            }
            rdSig32 <<= 8;
            rdSig32 += System.Convert.ToUInt32(r1);




            r1 = Finalise_Action();
            if (r1 != null)
            {
                return ("Get Signature: " + r1);
            }


            return rdSig32.ToString("X8");



        }

        /// <summary>
        /// Sends the fixed frame 0xac, 0x80, 0xff, 0xff, all through SendDataByte. It then returns
        /// null on success or labelled error text.
        /// </summary>
        public static string AVR_ISP_ChipErase(){

			string r1;

			ComProgLowLeveLSPI.Line_Level_Init_State();

            r1 = ComProgLowLeveLSPI.SendDataByte(0xac);
			if (r1.Length > 5) { 
				return ("Chip Erase(0): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendDataByte(0x80);
			if (r1.Length > 5) { 
				return ("Chip Erase(1): " + r1 );
			}

            r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("Chip Erase(2): " + r1 );
			}

            r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("Chip Erase(3): " + r1 );
			}

			r1 = Finalise_Action();

			if (r1 != null) { 
				return ("Chip Erase: " + r1 );
			}




			return r1;

		}

        /// <summary>
        /// Only addresses 0, 1 and 2 are accepted; anything else returns "Read Fuse(?)" before any
        /// byte is sent. The address picks the first two bytes (0x50 0x00, 0x58 0x08 or 0x50 0x08).
        /// Two 0xff bytes follow.
        /// </summary>
        public static string AVR_ISP_ReadFuse(byte ReadFuseAddress){

			string r1, r2;


			ComProgLowLeveLSPI.Line_Level_Init_State();




			switch (ReadFuseAddress) {

				case 0x00:

					r1 = ComProgLowLeveLSPI.SendDataByte(0x50);
					if (r1.Length > 5) { 
						return ("Read Fuse(00): " + r1 );
					}

					r1 = ComProgLowLeveLSPI.SendDataByte(0x00);
					if (r1.Length > 5) { 
						return ("Read Fuse(01): " + r1 );
					}
					break;


				case 0x01:

					r1 = ComProgLowLeveLSPI.SendDataByte(0x58);
					if (r1.Length > 5) { 
						return ("Read Fuse(10): " + r1 );
					}

					r1 = ComProgLowLeveLSPI.SendDataByte(0x08);
					if (r1.Length > 5) { 
						return ("Read Fuse(11): " + r1 );
					}
					break;

				case 0x02:
					r1 = ComProgLowLeveLSPI.SendDataByte(0x50);
					if (r1.Length > 5) { 
						return ("Read Fuse(20): " + r1 );
					}

					r1 = ComProgLowLeveLSPI.SendDataByte(0x08);
					if (r1.Length > 5) { 
						return ("Read Fuse(21): " + r1 );
					}
					break;

				default:


					return ("Read Fuse(?)");

			}

			r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("Read Fuse(x2): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("Read Fuse(x3): " + r1 );
			}

			// The reply to the fourth byte is copied aside because r1 is reused for
			// Finalise_Action's result. On success that reply string is returned unparsed.
			r2 = r1;
			r1 = Finalise_Action();
			if (r1 != null) { 
				return ("Read Fuse: " + r1 );
			}

			return r2;


		}

        /// <summary>
        /// Accepts fuse addresses 0, 1, 2 and 0x5a; any other address returns "Write Fuse(?)" with
        /// nothing sent. The frame is 0xac, a selector byte, 0xff, then the full FuseByte_. The
        /// selectors are 0xa0, 0xa8 and 0xa4, or a computed one for 0x5a.
        /// </summary>
        public static string AVR_ISP_WriteFuse(byte FuseByte_, byte FuseAddress_)
        {

            string r1;


            ComProgLowLeveLSPI.Line_Level_Init_State();


            switch (FuseAddress_)
            {

                case 0x00:

                    r1 = ComProgLowLeveLSPI.SendDataByte(0xac);
                    if (r1.Length > 5)
                    {
                        return ("Write Fuse(00): " + r1);
                    }

                    r1 = ComProgLowLeveLSPI.SendDataByte(0xa0);
                    if (r1.Length > 5)
                    {
                        return ("Write Fuse(01): " + r1);
                    }
                    break;


                case 0x01:

                    r1 = ComProgLowLeveLSPI.SendDataByte(0xac);
                    if (r1.Length > 5)
                    {
                        return ("Write Fuse(10): " + r1);
                    }

                    r1 = ComProgLowLeveLSPI.SendDataByte(0xa8);
                    if (r1.Length > 5)
                    {
                        return ("Write Fuse(11): " + r1);
                    }
                    break;

                case 0x02:

                    r1 = ComProgLowLeveLSPI.SendDataByte(0xac);
                    if (r1.Length > 5)
                    {
                        return ("Write Fuse(20): " + r1);
                    }

                    r1 = ComProgLowLeveLSPI.SendDataByte(0xa4);
                    if (r1.Length > 5)
                    {
                        return ("Write Fuse(21): " + r1);
                    }
                    break;

                case 0x5a: // FUSE_LOCK_0_

                    r1 = ComProgLowLeveLSPI.SendDataByte(0xac);
                    if (r1.Length > 5)
                    {
                        return ("Write Fuse(90): " + r1);
                    }

                    // Only the low four bits of FuseByte_ go into the selector. Example: FuseByte_
                    // 0x3c gives 0xb0 | 0x0c = 0xbc, and the fourth byte still carries the whole
                    // 0x3c.
                    r1 = ComProgLowLeveLSPI.SendDataByte((byte) (0xb0 | (FuseByte_ & 0x0f)));
                    if (r1.Length > 5)
                    {
                        return ("Write Fuse(91): " + r1);
                    }
                    break;



                default:


                    return ("Write Fuse(?)");

            }

            r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
            if (r1.Length > 5)
            {
                return ("Write Fuse(x2): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendDataByte(FuseByte_);
            if (r1.Length > 5)
            {
                return ("Write Fuse(x3): " + r1);
            }

            r1 = Finalise_Action();
            if (r1 != null)
            {
                return ("Write Fuse: " + r1);
            }

            return r1;


        }

        /// <summary>
        /// Sends 0x24, 0x00, 0xff, 0xff and returns the reply to the last byte as is, without
        /// calling Finalise_Action.
        /// </summary>
        public static string AT89_ISP_ReadLock(byte ReadLockAddress){

			string r1;


			ComProgLowLeveLSPI.Line_Level_Init_State();
            r1 = ComProgLowLeveLSPI.SendByteSPI(0x24);
			if (r1.Length > 5) { 
				return ("Read Lock(0): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(0x00);
			if (r1.Length > 5) { 
				return ("Read Lock(1): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(0xff);
			if (r1.Length > 5) { 
				return ("Read Lock(2): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("Read Lock(3): " + r1 );
			}



			return r1;
		}

        /// <summary>
        /// Same frame shape as AT89_ISP_ReadLock with 0x58 as the first byte, and likewise it
        /// returns the raw reply without Finalise_Action.
        /// </summary>
        public static string AVR_ISP_ReadLock(byte ReadLockAddress)
        {

            string r1;


            ComProgLowLeveLSPI.Line_Level_Init_State();
            r1 = ComProgLowLeveLSPI.SendByteSPI(0x58);
            if (r1.Length > 5)
            {
                return ("Read Lock(0): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(0x00);
            if (r1.Length > 5)
            {
                return ("Read Lock(1): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(0xff);
            if (r1.Length > 5)
            {
                return ("Read Lock(2): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
            if (r1.Length > 5)
            {
                return ("Read Lock(3): " + r1);
            }



            return r1;
        }

        /// <summary>
        /// Keeps bits 2 to 4 of LockData_ and sends one frame per set bit, starting at bit 2. It
        /// stops at the first clear bit, with the second byte counting up from 0xe1.
        /// </summary>
        public static string AT89_ISP_WriteLock(int LockData_){

			string r1 = null;
			
			// Example: 0x0c becomes 3 after the shift and mask, so frames with 0xe1 and 0xe2 are
			// sent. For 0x14 the result is 5, and only the 0xe1 frame is sent because bit 1 is
			// clear.
			LockData_ >>= 2;

			LockData_ &= 7;


			// The lines are prepared only when at least one frame will go out. Finalise_Action
			// still runs when none does.
			if ((LockData_ & 1) == 1) {

				ComProgLowLeveLSPI.Line_Level_Init_State();

			}







			byte cmd_ = 0xe1;


			while ( (LockData_ & 1) == 1) {
				
				r1 = ComProgLowLeveLSPI.SendByteSPI(0xac);
				if (r1.Length > 5) { 
					return ("Write Lock(0): " + r1 );
				}

				r1 = ComProgLowLeveLSPI.SendByteSPI(cmd_);
				if (r1.Length > 5) { 
					return ("Write Lock(1): " + r1 );
				}

				r1 = ComProgLowLeveLSPI.SendByteSPI(0xff);
				if (r1.Length > 5) { 
					return ("Write Lock(2): " + r1 );
				}

				r1 = ComProgLowLeveLSPI.SendByteSPI(0xff);
				if (r1.Length > 5) { 
					return ("Write Lock(3): " + r1 );
				}
				// Each frame is followed by the full ComProgExe.MaxWriteTimeout_ms wait before the
				// next one is clocked out.
				ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);




				cmd_++;
				LockData_ >>= 1;
				
			}

			r1 = Finalise_Action();

			if (r1 != null) { 
				return ("Write Lock: " + r1 );
			}


			
			return r1;

		}

        /// <summary>
        /// Sends 0xac, LockData_ | 0xf9, 0xff, then the low byte of LockData_. Example: 0x3c gives
        /// a second byte of 0xfd and a fourth byte of 0x3c.
        /// </summary>
        public static string AVR_ISP_WriteLock(int LockData_)
        {

            string r1;


            ComProgLowLeveLSPI.Line_Level_Init_State();

            r1 = ComProgLowLeveLSPI.SendByteSPI(0xac);
            if (r1.Length > 5)
            {
                return ("Write Lock(0): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI((byte) (LockData_ | 0xf9));
            if (r1.Length > 5)
            {
                return ("Write Lock(1): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(0xff);
            if (r1.Length > 5)
            {
                return ("Write Lock(2): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI((byte) LockData_);
            if (r1.Length > 5)
            {
                return ("Write Lock(3): " + r1);
            }

            r1 = Finalise_Action();

            if (r1 != null)
            {
                return ("Write Lock: " + r1);
            }



            return r1;

        }

        /// <summary>
        /// Only the low 16 bits of the address are sent, high byte first. Example: 0x12345 goes out
        /// as 0x23 then 0x45. The raw reply string is returned without Finalise_Action.
        /// </summary>
        public static string AVR_ISP_ReadEEPROMByte(uint ByteAddress){

			string r1;

			byte BA_hi = (byte) (ByteAddress >> 8);
			byte BA_lo = (byte) ByteAddress;


			ComProgLowLeveLSPI.Line_Level_Init_State();


			r1 = ComProgLowLeveLSPI.SendByteSPI(0xa0);
			if (r1.Length > 5) { 
				return ("Read EEPROM(0): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(BA_hi);
			if (r1.Length > 5) { 
				return ("Read EEPROM(1): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(BA_lo);
			if (r1.Length > 5) { 
				return ("Read EEPROM(2): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("Read EEPROM(3): " + r1 );
			}



			return r1;

		}

        /// <summary>
        /// Uses the same address split as the EEPROM read. It returns null right after the data
        /// byte, with no write delay and no Finalise_Action.
        /// </summary>
        public static string AVR_ISP_WriteEEPROMByte(uint ByteAddress, byte EEData)
        {

            string r1;

            byte BA_hi = (byte)(ByteAddress >> 8);
            byte BA_lo = (byte)ByteAddress;


            ComProgLowLeveLSPI.Line_Level_Init_State();


            r1 = ComProgLowLeveLSPI.SendByteSPI(0xc0);
            if (r1.Length > 5)
            {
                return ("Write EEPROM(0): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(BA_hi);
            if (r1.Length > 5)
            {
                return ("Write EEPROM(1): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(BA_lo);
            if (r1.Length > 5)
            {
                return ("Write EEPROM(2): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI(EEData);
            if (r1.Length > 5)
            {
                return ("Write EEPROM(3): " + r1);
            }



            return null;

        }

        /// <summary>
        /// Sends 0x20 and the 16-bit byte address high byte first, then returns the reply to the
        /// 0xff byte unparsed.
        /// </summary>
        public static string AT89_ISP_ReadCodeByte(uint ByteAddress){

			string r1;

			byte BA_hi = (byte) (ByteAddress >> 8);
			byte BA_lo = (byte) ByteAddress;

			ComProgLowLeveLSPI.Line_Level_Init_State();

			r1 = ComProgLowLeveLSPI.SendByteSPI(0x20);
			if (r1.Length > 5) { 
				return ("ReadCode(0): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(BA_hi);
			if (r1.Length > 5) { 
				return ("ReadCode(1): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendByteSPI(BA_lo);
			if (r1.Length > 5) { 
				return ("ReadCode(2): " + r1 );
			}

			r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
			if (r1.Length > 5) { 
				return ("ReadCode(3): " + r1 );
			}



			return r1;
		}

        /// <summary>
        /// Treats ByteAddress as a byte index into word-wide memory. Bit 0 picks the first byte,
        /// 0x28 for odd and 0x20 for even, and the word address ByteAddress &gt;&gt; 1 fills the
        /// next two bytes.
        /// </summary>
        public static string AVR_ISP_ReadCodeByte(uint ByteAddress)
        {

            string r1;


            ComProgLowLeveLSPI.Line_Level_Init_State();

            if ( (ByteAddress & 1) == 1)
            {
                r1 = ComProgLowLeveLSPI.SendByteSPI(0x28);
            }
            else
            {
                r1 = ComProgLowLeveLSPI.SendByteSPI(0x20);
            }
            if (r1.Length > 5)
            {
                return ("ReadCode(0): " + r1);
            }

            // Example: ByteAddress 0x1235 is odd, so 0x28 is sent. The word address 0x091a then
            // goes out as 0x09 and 0x1a. Word-address bits above 16 are dropped by the byte casts.
            r1 = ComProgLowLeveLSPI.SendByteSPI((byte) (ByteAddress >> 9));
            if (r1.Length > 5)
            {
                return ("ReadCode(1): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI((byte) (ByteAddress >> 1));
            if (r1.Length > 5)
            {
                return ("ReadCode(2): " + r1);
            }



            r1 = ComProgLowLeveLSPI.SendDataByte(0xff);
            if (r1.Length > 5)
            {
                return ("ReadCode(3): " + r1);
            }



            return r1;
        }

        /// <summary>
        /// Page_Address_ doubles as the index into CodeData_; where the array is too short, 0xff is
        /// sent in place of data. It returns null on success and does not call Finalise_Action.
        /// </summary>
        public static string AT89_ISP_WriteCodePage(ref byte[] CodeData_, uint Page_Address_, ushort CodePageSize_){

			string r1;

			ComProgLowLeveLSPI.Line_Level_Init_State();


            // Byte mode sends 0x40, the 16-bit address and one data byte, with no delay after it.
            if (CodePageSize_ == 1)
            {
                r1 = ComProgLowLeveLSPI.SendByteSPI(0x40);
                if (r1.Length > 5)
                {
                    return ("WriteCodePage(0): " + r1);
                }

                r1 = ComProgLowLeveLSPI.SendByteSPI((byte)(Page_Address_ >> 8));
                if (r1.Length > 5)
                {
                    return ("WriteCodePage(1): " + r1);
                }

                r1 = ComProgLowLeveLSPI.SendByteSPI((byte)Page_Address_);
                if (r1.Length > 5)
                {
                    return ("WriteCodePage(2): " + r1);
                }

                if (CodeData_.Length > Page_Address_)
                {
                    r1 = ComProgLowLeveLSPI.SendByteSPI(CodeData_[Page_Address_]);
                }
                else
                {
                    r1 = ComProgLowLeveLSPI.SendByteSPI(0xff);
                }


                if (r1.Length > 5)
                {
                    return ("WriteCodePage(3): " + r1);
                }



            }
            else
            {

                // Page mode sends only the high byte of Page_Address_. Its low byte selects the
                // starting element of CodeData_ but is not transmitted.
                r1 = ComProgLowLeveLSPI.SendByteSPI(0x50);
                if (r1.Length > 5)
                {
                    return ("WriteCodePage(0): " + r1);
                }

                r1 = ComProgLowLeveLSPI.SendByteSPI((byte)(Page_Address_ >> 8));
                if (r1.Length > 5)
                {
                    return ("WriteCodePage(1): " + r1);
                }

                for (ushort k = 0; k < CodePageSize_; k++)
                {

                    // Example: Page_Address_ 0x100, page size 256 and an array of 0x180 bytes. The
                    // elements 0x100 to 0x17f are sent, followed by 128 bytes of 0xff.
                    if (CodeData_.Length > (Page_Address_ + k))
                    {
                        r1 = ComProgLowLeveLSPI.SendByteSPI(CodeData_[Page_Address_ + k]);
                    }
                    else
                    {
                        r1 = ComProgLowLeveLSPI.SendByteSPI(0xff);
                    }


                    if (r1.Length > 5)
                    {
                        return ("WriteCodePage(" + k.ToString() + "): " + r1);
                    }
                    // The wait follows every data byte, so a page costs CodePageSize_ times
                    // MaxWriteTimeout_ms.
                    ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);

                }

            }

			

			return null;

		}

        /// <summary>
        /// Uses the same odd/even and word-address encoding as AVR_ISP_ReadCodeByte, but with 0x48
        /// for odd and 0x40 for even. CodeData is the fourth byte.
        /// </summary>
        public static string AVR_ISP_LoadCode_to_Page(byte CodeData, uint ByteAddress)
        {

            string r1;


            ComProgLowLeveLSPI.Line_Level_Init_State();

            if ((ByteAddress & 1) == 1)
            {
                r1 = ComProgLowLeveLSPI.SendByteSPI(0x48);
            }
            else
            {
                r1 = ComProgLowLeveLSPI.SendByteSPI(0x40);
            }
            if (r1.Length > 5)
            {
                return ("LoadCode(0): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI((byte)(ByteAddress >> 9));
            if (r1.Length > 5)
            {
                return ("LoadCode(1): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI((byte)(ByteAddress >> 1));
            if (r1.Length > 5)
            {
                return ("LoadCode(2): " + r1);
            }


            r1 = ComProgLowLeveLSPI.SendByteSPI(CodeData);
            if (r1.Length > 5)
            {
                return ("LoadCode(3): " + r1);
            }

            // On success this returns the reply to the data byte rather than null, so callers must
            // not test it for null to detect success.
            return r1;
        }

        /// <summary>
        /// Sends 0x4c with the word address encoded as in AVR_ISP_LoadCode_to_Page, then 0xff. It
        /// returns null with no delay and no Finalise_Action.
        /// </summary>
        public static string AVR_ISP_WriteCodePage(uint ByteAddress)
        {

            string r1;


            ComProgLowLeveLSPI.Line_Level_Init_State();

            r1 = ComProgLowLeveLSPI.SendByteSPI(0x4C);
            if (r1.Length > 5)
            {
                return ("WriteCodePage(0): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI((byte)(ByteAddress >> 9));
            if (r1.Length > 5)
            {
                return ("WriteCodePage(1): " + r1);
            }

            r1 = ComProgLowLeveLSPI.SendByteSPI((byte)(ByteAddress >> 1));
            if (r1.Length > 5)
            {
                return ("WriteCodePage(2): " + r1);
            }


            r1 = ComProgLowLeveLSPI.SendByteSPI(0xff);
            if (r1.Length > 5)
            {
                return ("WriteCodePage(3): " + r1);
            }

            return null;
        }

        /// <summary>
        /// Callers treat a non-null result as error text. The result is whatever MOSI_Set_State
        /// returned, and the whole call adds about 4 ms of delay.
        /// </summary>
        protected static string Finalise_Action() {


			string r1;


			// wait for last paramater to complete before shutting down
			ComProgLowLeveLSPI.SPI_Delay_ms(2);

			// return to nominally low output
			r1 = ComProgLowLeveLSPI.MOSI_Set_State(0);


			ComProgLowLeveLSPI.SPI_Delay_ms(2);

			return r1;

		}


	}
}
