// Stand-in for the Wwise sound engine (AK.Wwise, AkBank): banks hold nothing and loading them does nothing.
using UnityEngine;

namespace AK.Wwise
{
    public class Bank
    {
        public void Load(bool decodeBank = false, bool saveDecodedBank = false) { }
    }
}

public class AkBank : MonoBehaviour
{
    public AK.Wwise.Bank data = new AK.Wwise.Bank();
}
