/*
 * Builds a 128-character key string from eight stored string fragments on the first request and
 * caches it in a static field for later calls.
 */
using System.Security.Cryptography;
using UnityEngine;

public class GamePublicKeyGannerator : MonoBehaviour
{
	public class KeyGroup1 {
		public string _key1 = "cGEVzdBoJA{{]HF";
		public string _key4 = "gzmkU:Um`CZKHO_y";
		public string _key3 = "HM<{kBJBme@M'hB";
		public string _key2 = "U{_{MM_NF]MNI]N";
	}
	public class KeyGroup2 {
		public string _key2 = "Fd^bETN`f?>'@}=zt";
		public string _key1 = "U'9{9N`']A:{^D;M}";
		public string _key3 = "Gcu@}zjaOoxAZ[AGh";
		public string _key4 = "{MMI]M11u:I{YTOA";
	}
	
	private static string PUBLIC_KEY = null;
	
	private static int ORIGINAL_PUBLIC_KEY_LENGTH = 128;
	
	private static string CombineEncryptedKey() {
		KeyGroup1 key1 = new KeyGroup1();
		KeyGroup2 key2 = new KeyGroup2();
		
		// Joins the fragments by number (key1 to key4 in group 1, then in group 2), not in the
		// order they are declared.
		return key1._key1+key1._key2+key1._key3+key1._key4+
			key2._key1+key2._key2+key2._key3+key2._key4;
	}

    public static string GetPublicKey()
    {
		// Computed once; every later call returns the cached string.
		if (PUBLIC_KEY == null) {
			string encryptedKey = CombineEncryptedKey();
			char[] organKey = new char[ORIGINAL_PUBLIC_KEY_LENGTH];
			for(int i = 0; i < ORIGINAL_PUBLIC_KEY_LENGTH; i++) {
				// Output character i comes from combined index i XOR 9, which swaps positions
				// within each block of 16 and keeps every read inside the first 128 characters.
				// The result is then XORed with 12; for example, i = 0 reads index 9.
				organKey[i] = (char)(encryptedKey[i ^ 9] ^ 12);
			}
			PUBLIC_KEY = new string(organKey);
		}
		
        return PUBLIC_KEY;
    }
	
}
