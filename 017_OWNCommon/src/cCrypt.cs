/*
 * Derives a numeric response from two decimal strings: each digit of Operation, read left to
 * right, picks a 32-bit transform (rotation, byte reorder or bit inversion) applied to the
 * password number in turn. The final value is returned as decimal text; BuildCrypt forwards to the
 * private routine.
 */
#region


#endregion

namespace OWN.Common
{
	/// <summary>
	///     Calcolo response Xopen
	/// </summary>
	public class cCrypt
	{
		public string BuildCrypt( string Operation, string Password )
		{
			return PRIVATE_BuildCrypt( Operation, Password );
		}

		private string PRIVATE_BuildCrypt( string Operation, string Password )
		{
			uint t_Temp = 0;
			int i;

			// Both parses throw on empty text, non-digits or values above 4294967295, so Operation
			// is limited to ten digits even though each digit is used only as a step code.
			uint t_OperationCode = uint.Parse( Operation );
			uint t_Pass = uint.Parse( Password );
		
			// The first step reads t_Pass and later steps read t_Temp, so a leading 0 copies the
			// password and a later 0 changes nothing. Example: Operation 19, Password 1 gives
			// 33554432 after rotating right 7, then 4261412863 after inversion.
			for( i = 1; i <= Operation.Length; i++ )
			{
				int t_Step = int.Parse( Operation.Substring( i - 1, 1 ) );

				switch( t_Step )
				{
					// "0" do nothing
					case 0:
					{
						if( i == 1 ) t_Temp = t_Pass;
					}
						break;

						// "1" rotate right 7
					case 1:
					{
						if( i == 1 )
							t_Temp = RotateRight( t_Pass, 7 );
						else
							t_Temp = RotateRight( t_Temp, 7 );
					}
						break;

						// "2"  rotate right 4
					case 2:
					{
						if( i == 1 )
							t_Temp = RotateRight( t_Pass, 4 );
						else
							t_Temp = RotateRight( t_Temp, 4 );
					}
						break;

						// "3" rotate right 3
					case 3:
					{
						if( i == 1 )
							t_Temp = RotateRight( t_Pass, 3 );
						else
							t_Temp = RotateRight( t_Temp, 3 );
					}
						break;

						// "4" rotate sx 1
					case 4:
					{
						if( i == 1 )
							t_Temp = RotateLeft( t_Pass, 1 );
						else
							t_Temp = RotateLeft( t_Temp, 1 );
					}
						break;

						// "5" rotate sx 5
					case 5:
					{
						if( i == 1 )
							t_Temp = RotateLeft( t_Pass, 5 );
						else
							t_Temp = RotateLeft( t_Temp, 5 );
					}
						break;

						// "6" rotate sx 12
					case 6:
					{
						if( i == 1 )
							t_Temp = RotateLeft( t_Pass, 12 );
						else
							t_Temp = RotateLeft( t_Temp, 12 );
					}
						break;

						// "7" swap 1234 4132
					case 7:
					{
						if( i == 1 )
							t_Temp = Swap_1234_4132( t_Pass );
						else
							t_Temp = Swap_1234_4132( t_Temp );
					}
						break;

						// "8" swap 1234 3421
					case 8:
					{
						if( i == 1 )
							t_Temp = Swap_1234_3421( t_Pass );
						else
							t_Temp = Swap_1234_3421( t_Temp );
					}
						break;

						// "9" invert bits
					case 9:
					{
						if( i == 1 )
							t_Temp = ~t_Pass;
						else
							t_Temp = ~t_Temp;
					}
						break;
				}
			}

			return ExtractCrypt( t_Temp );

		}

		private uint Swap( uint ValueIn )
		{
			uint t_L = ValueIn & 0x0000FFFF;
			uint t_H = ValueIn >> 16;

			t_L <<= 16;

			uint y = t_L + t_H;
			return y;
		}

		private uint Swap_1234_4132( uint ValueIn )
		{
			uint t_B1 = ValueIn & 0x000000FF;
			uint t_B2 = ( ValueIn & 0x0000FF00 ) >> 8;
			uint t_B3 = ( ValueIn & 0x00FF0000 ) >> 16;
			uint t_B4 = ( ValueIn & 0xFF000000 ) >> 24;

			// Bytes count from the least significant: 0x44332211 becomes 0x11442233; the fields
			// don't overlap, so adding equals OR-ing.
			uint y = ( t_B1 << 24 ) + ( t_B4 << 16 ) + ( t_B2 << 8 ) + t_B3;
			return y;
		}

		private uint Swap_1234_3421( uint ValueIn )
		{
			uint t_B1 = ValueIn & 0x000000FF;
			uint t_B2 = ( ValueIn & 0x0000FF00 ) >> 8;
			uint t_B3 = ( ValueIn & 0x00FF0000 ) >> 16;
			uint t_B4 = ( ValueIn & 0xFF000000 ) >> 24;

			// With the same numbering, 0x44332211 becomes 0x22113344.
			uint y = ( t_B2 << 24 ) + ( t_B1 << 16 ) + ( t_B3 << 8 ) + t_B4;
			return y;
		}

		private string ExtractCrypt( uint ValueIn )
		{
			// Splitting and rejoining the 16-bit halves gives back ValueIn, so the result is
			// ValueIn as unpadded decimal text.
			uint t_Val = ValueIn & 0x0000FFFF;
			uint t_H = ValueIn >> 16;
			t_H = t_H << 16;
			t_H = t_H + t_Val;

			return t_H.ToString();
		}

		private uint ShiftLeft( uint value, int times )
		{
			return value << times;
		}

		private uint ShiftRight( uint value, int times )
		{
			return value >> times;
		}

		private uint RotateLeft( uint value, int times )
		{
			// C# masks a uint shift count to five bits, so times 0 returns value unchanged; the
			// digit steps use 1, 5 and 12 here.
			return ( value << times ) | ( value >> ( 32 - times ) );
		}

		private uint RotateRight( uint value, int times )
		{
			return ( value >> times ) | ( value << ( 32 - times ) );
		}
	}
}
