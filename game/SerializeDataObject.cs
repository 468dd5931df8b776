/*
 * Writes a balance text into a serialized wrapper file under the project's data folder. It also
 * records a SHA-256 checksum of the text in a name_hash entry that matches the file name. The
 * instance property finds the scene object once and caches it.
 */
using System.IO;
using UnityEngine;

public class SerializeDataObject : MonoBehaviour
{
    public TextAsset[] balancesFiles; //not used anymore
    [SerializeField] private TextAsset[] balanceDatas;
    [SerializeField] private string[] _CheckSums;

    private static SerializeDataObject serializeDataObject;
    public string WriteBinaryCompressedFile(string textData, string name)
    {
		SerializableObject serializeObject = new SerializableObject
		{
            dataString = textData
		};

		if (_CheckSums == null || _CheckSums.Length != balanceDatas.Length)
        {
			// Resizing replaces every stored checksum with null, and each null entry later counts
			// as a match.
			_CheckSums = new string[balanceDatas.Length];
		}
        for (int i = 0; i < GetBalanceDataCheckSums().Length; i++)
        {
			string checkSumName = string.Empty;
			string checkSumSumValue = string.Empty;
			// An entry that fails to split, including a null one or one with no underscore, is
			// treated as belonging to name, so such a slot is overwritten when no earlier entry
			// matches.
			try
			{
				checkSumName = GetBalanceDataCheckSums()[i].Split('_')[0];
				checkSumSumValue = GetBalanceDataCheckSums()[i].Split('_')[1];
			}
			catch (System.Exception)
			{
				checkSumName = name;
			}

			
			if (checkSumName.Equals(name, System.StringComparison.OrdinalIgnoreCase))
			{
				// Name matching ignores case but keeps the stored spelling; for example, an entry
				// IRAN_old matched by Iran becomes IRAN_ followed by the new hash.
				GetBalanceDataCheckSums()[i] = string.Format("{0}_{1}", checkSumName , Utilities.GetHashSHA256(textData));
				break;
			}
        }

		
		string serializeData = Utilities.SerializeToString(serializeObject);

		// For name Iran the file is Data-Files\BinIran.txt under Application.dataPath, and it is
		// overwritten on each call.
		StreamWriter writer =  new StreamWriter(Application.dataPath + "\\Data-Files\\Bin"+ name + ".txt");
		writer.Write(serializeData);
		writer.Close();
		return serializeData;
	}

	public TextAsset[] GetBalanceSerializedFiles()
    {
		return balanceDatas;
    }

	public string[] GetBalanceDataCheckSums()
	{
		return _CheckSums;
	}

	public static SerializeDataObject instance
	{
		get
		{
			if (serializeDataObject == null)
			{
				serializeDataObject = FindObjectOfType<SerializeDataObject>();
			}
			return serializeDataObject;
		}
	}
}

[System.Serializable]
public class SerializableObject 
{
    private string _dataString;
    public string dataString { get; set; }
}
