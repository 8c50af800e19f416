/*
 * Helpers for finding the nearest point, formatting time, taking a non-negative modulo and
 * converting structs to and from bytes through unmanaged memory. StringCipher is reversible.
 * Encrypt XORs each character with a cycling key character, adds the key length and writes the
 * code as binary. It then cuts the bits into 4-bit groups and picks an alphabet character for each
 * group by value and by a position step that cycles 0 to 3. Decrypt undoes both stages in reverse
 * order.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace CarGame {
  public static class Utility {
    /// <summary>
    /// Returns -1 for an empty list or when no point lies within height vertically. Squared
    /// distances skip the square root. Ties keep the earlier index because the comparison is
    /// strict.
    /// </summary>
    public static int FindNearestPoint( List<Vector3> listPoints, Vector3 position, float height = 1000.0f ) {
        float nearestDistanceSqr = float.MaxValue;
        int near = -1;

        // 여기서 목록을 반복순환 하면서 차량과 가장 가까운
        // 점을 찾습니다. 대신 위치가 차량과
        // height 높이를 벗어나는 점은 무시합니다.
        for( int i = 0; i < listPoints.Count; i++ ) {
            if( Mathf.Abs( position.y - listPoints[ i ].y ) < height ) {
                Vector3 delta = listPoints[ i ] - position;
                float sqr_mag = delta.sqrMagnitude;
                if( sqr_mag < nearestDistanceSqr ) {
                    nearestDistanceSqr = sqr_mag;
                    near = i;
                }
            }
        }
        return near;
    }

    public static String FormatTime( float fullTime ) {
        // For example, 125.5 gives 2 minutes, 5 seconds and 50 hundredths, so "02:05:50".
        // Hundredths are truncated, and 100 minutes or more print as three digits.
        int intMinute = ( int )( fullTime / 60 );
        int intSecond = ( int )( fullTime % 60 );
        int intmSecond = ( int )( 100 * ( fullTime - ( int )fullTime ) );

        return String.Format( "{0:00}:{1:00}:{2:00}", intMinute, intSecond, intmSecond );
    }

    public static int Mod( int a, int n ) {
      // C# % keeps the sign of a, and adding n lifts the result to non-negative. For example,
      // Mod(-1,4) gives -1+4 = 3 and then 3%4 = 3. An n of 0 throws a divide-by-zero exception.
      return ( ( a %n ) + n ) % n;
    }

      /// <summary>
      /// obj must be a type that Marshal can lay out. The result length is its marshalled size.
      /// </summary>
      public static byte[] StructToBytes( object obj ) {

        // 1a. 다음을 할당할 크기를 가져옴 : http://msdn.microsoft.com/en-us/library/t2k0bzh5.aspx
        int size = Marshal.SizeOf( obj );

        // 2. 바이트[] 정의
        byte[] arr = new byte[size];

        // 3. 포인터 정의
        IntPtr ptr = Marshal.AllocHGlobal( size );

        // 4. 객체에서 포인터까지 복사
        Marshal.StructureToPtr( obj, ptr, false );

        // 5. IntPtr의 데이터를 바이트 배열에 복사
        Marshal.Copy( ptr, arr, 0, size );

        // 6. 포인터 해제
        Marshal.FreeHGlobal( ptr );

        // 7. 바이트[] 반환
        return arr;

    }

    /// <summary>
    /// obj must be non-null so that its size and type can be read, and arr must hold at least that
    /// many bytes. obj is replaced with a new boxed value.
    /// </summary>
    public static void BytesToStruct( byte[] arr, ref object obj ) {

        // 1a. 다음을 할당할 크기를 가져옴 : http://msdn.microsoft.com/en-us/library/t2k0bzh5.aspx
        int nSize = Marshal.SizeOf( obj );

        // 1b. 포인터 정의
        IntPtr ptr = Marshal.AllocHGlobal( nSize );

        // 2. 바이트 배열에서 데이터를 복사함...
        Marshal.Copy( arr, 0, ptr, nSize );

        // 3. 구조체로 변환
        obj = Marshal.PtrToStructure( ptr, obj.GetType() );

        // 4. 포인터 해제
        Marshal.FreeHGlobal( ptr );

    }

  }

  static internal class StringCipher {
    /// <summary>
    /// Each 4-bit value num owns the four slots num*4 to num*4+3, one for each step, so Encrypt
    /// uses indices 0 to 63 only.
    /// </summary>
    private static string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijk.mnopqrstuvwxyz-123456789+/=";

    public static string Encrypt( string cipherString, string key ) {
      int currentkeyIndex = 0;
      string buffer = string.Empty;
      foreach( char chrData in cipherString ) {
        // The key must be non-empty, or key[0] throws. For example, 'A' (65) with key "k" (107)
        // gives 65^107 = 42, plus 1 for the key length, which is 43 or "00101011".
        int nCoded = (chrData ^ key[currentkeyIndex]) + key.Length;
        if( ++currentkeyIndex >= key.Length ) {
          currentkeyIndex = 0;
        }
        // A code above 8 bits, as for Korean letters, is written as a 0 byte, which no character
        // codes to, then 24 bits.
        buffer += nCoded > 255 ? ToBinary( 0, 8 ) + ToBinary( nCoded, 24 ) : ToBinary( nCoded, 8 );
      }

      int currentItetateStep = 0;
      string encoded = string.Empty;
      // The buffer grows by 8 or 32 bits per character, so its length is a multiple of 4 and
      // Substring stays in range. Continuing the example, 0010 at step 0 gives index 8 'I' and
      // 1011 at step 1 gives index 45 't', so the output is "It". The step carries on across
      // characters.
      for( int index = 0; index < buffer.Length; index += 4 ) {
        int num = FromBinary( buffer.Substring( index, 4 ) );
        encoded += CharAt( num * 4 + currentItetateStep );
        if( ++currentItetateStep > 3 ) {
          currentItetateStep = 0;
        }
      }
      return encoded;
    }

    public static string Decrypt( string cipherText, string key ) {
      int currentItetateStep = 0;
      string buffer = string.Empty;
      foreach( char chrData in cipherText ) {
        // A character outside the alphabet gives IndexOf -1. At every step that becomes 0 or -1,
        // which ToBinary writes as "0000".
        int num = (IndexOf( chrData ) - currentItetateStep) / 4;
        buffer += ToBinary( num, 4 );
        if( ++currentItetateStep > 3 ) {
          currentItetateStep = 0;
        }
      }

      int currentKeyIndex = 0;
      string decrypted = string.Empty;
      for( int index = 0; index < buffer.Length; index += 8 ) {
        // Leftover bits fewer than 8 are dropped.
        if( index + 8 > buffer.Length ) {
          break;
        }
        int offset = FromBinary( buffer.Substring( index, 8 ) );
        // A zero byte followed by at least 24 more bits is read as the 24-bit marker form. A zero
        // byte at the end stays 0.
        if( offset == 0 && index + 32 <= buffer.Length ) {
          offset = FromBinary( buffer.Substring( index + 8, 24 ) );
          index += 24;
        }
        // Subtraction binds tighter than ^, so this is (offset - key.Length) ^ key char. For
        // example, 43-1 = 42, and 42^107 = 65 'A'.
        int charCode = offset - key.Length ^ key[currentKeyIndex];
        if( ++currentKeyIndex >= key.Length ) {
          currentKeyIndex = 0;
        }
        decrypted += new string( (char)charCode, 1 );
      }

      return decrypted;
    }

    private static int IndexOf( char chr ) {
      return alphabet.IndexOf( chr );
    }

    private static string CharAt( int v ) {
      if( v > alphabet.Length  ) {
        return "=";
      }
      return new string( alphabet[v], 1 );
    }

    /// <summary>
    /// Collects bits low-first, reverses them and pads on the left with zeros to len. A v of 0 or
    /// less gives all zeros. A value needing more than len bits makes the padding count negative,
    /// and the string constructor throws.
    /// </summary>
    private static string ToBinary( int v, int len ) {
      string result = string.Empty;
      for( ; v > 0; v /= 2 ) {
        result += v % 2;
      }

      string reverseCode = string.Empty;
      foreach( char chr in result ) {
        reverseCode = new string( chr, 1 ) + reverseCode;
      }

      result = reverseCode;
      result = new string( '0', (len - result.Length) ) + result;

      return result;
    }

    private static int FromBinary( string v ) {
      return Convert.ToInt32( v, 2 );
    }
  }

}
