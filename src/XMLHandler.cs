/*
 * Writes objects to XML files and reads them back through XmlSerializer. Saving goes straight to
 * disk and can back up the old file first. Loading is asynchronous: loadXML records a finish
 * delegate and a target type under the file name in static tables, then asks ResourceCenter for
 * the text. onLoadingStringFinished matches the reply back by name, deserializes it and calls the
 * delegate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using System.Text;
using System.Data;
using System.Xml;
using System.Xml.Serialization;

public class XMLhandler {
	private XMLhandler() {
	}

	private static Hashtable loadingObjectFinishedTable = new Hashtable();
	private static Hashtable loadingObjectTypeTable = new Hashtable();

	private static XMLhandler mInstance = null;

	public static XMLhandler instance {
		get {
			if(mInstance == null)
			{
				mInstance = new XMLhandler();
			}
			return mInstance;
		}
    }

	//*************************************************
	public bool makeXML(string name, object obj, bool append)
	{
		string path = UtilityConfig.instance.xmlDataPathLocal;
		string backupPath = UtilityConfig.instance.getXMLDataBackupPath();

		return makeXML(name,obj,append,path,backupPath);
	}
	public bool makeXML(string name, object obj, bool append,  string path, string backupPath)
	{
		//name: without .xml postfix

		string pname = name + ".xml";
		try
		{
            FileInfo file = new FileInfo(path + pname);
            // A backup copy, with the current date string in its name, is made only when an
            // existing file is about to be overwritten rather than appended, and only if a backup
            // folder is given.
            if (file.Exists && !append && backupPath != null)
            {
                file.CopyTo(backupPath + name + "_" + CommonFunc.getNowDateString() + ".xml",true);
            }

			using (StreamWriter writer = new StreamWriter(path + pname,append,System.Text.Encoding.UTF8))
			{
				XmlSerializer serializer = new XmlSerializer(obj.GetType());
				serializer.Serialize(writer, obj);
				writer.Close();
			}

		}
		catch (System.Exception e)
		{
			// Any failure, including one in the backup copy, is logged and reported as false
			// instead of thrown.
			Debug.Log("PC Cannot write XML file: " + e.Message + " to " + path + pname);
			return false;
		}

		return true;
	}
	
	//*************************************************
	public void loadXML(string name, System.Type classType, LoadingDelegate.LoadingObjectFinishedDelegate finishDelegate, ZipLoader ziploader = null )
	{
		// Both tables are keyed by the bare name and nothing here removes entries, so a second
		// loadXML for the same name replaces the delegate and type. Any later reply for that name
		// then goes to the latest delegate.
		if(loadingObjectFinishedTable.ContainsKey(name))
		{
			loadingObjectFinishedTable[name] = finishDelegate;
		}
		else
		{
			loadingObjectFinishedTable.Add(name,finishDelegate);
		}
		
		if(loadingObjectTypeTable.ContainsKey(name))
		{
			loadingObjectTypeTable[name] = classType;
		}
		else
		{
			loadingObjectTypeTable.Add(name,classType);
		}
		
		
		string fullname = name + ".xml";
		ResourceCenter.instance.LoadFile(fullname,new LoadingDelegate.LoadingStringFinishedDelegate(onLoadingStringFinished),ziploader);
	}
	
	private void onLoadingStringFinished(string fileName, string result)
	{
		string path = fileName;
		// Strips the .xml suffix added in loadXML so the name matches the table keys, e.g.
		// "levels.xml" becomes "levels".
		if(path.EndsWith(".xml"))
		{
			path = path.Substring(0,path.Length-4);
		}
		
		object obj = null;
		
		// A null or empty result, or a name with no registered type, still calls the delegate, but
		// with a null object.
		if(result != null && result != string.Empty && loadingObjectTypeTable.ContainsKey(path))
		{
			obj = DeserializeObject(result, (System.Type)loadingObjectTypeTable[path]);
		}
		
		if(loadingObjectFinishedTable.ContainsKey(path))
		{
			LoadingDelegate.LoadingObjectFinishedDelegate fun = (LoadingDelegate.LoadingObjectFinishedDelegate)loadingObjectFinishedTable[path];
			fun.Invoke(path,obj);
		}
	}
	
	// serialize xml ========================================================================================
	private string UTF8ByteArrayToString(byte[] characters)
	{

		UTF8Encoding encoding = new UTF8Encoding();
		string constructedString = encoding.GetString(characters);
		return (constructedString);
	}
	
	private byte[] StringToUTF8ByteArray(string pXmlString)
	{
		UTF8Encoding encoding = new UTF8Encoding();
		byte[] byteArray = encoding.GetBytes(pXmlString);
		return byteArray;
	}

	// Here we serialize the given object
	public string SerializeObject(object pObject)
	{
		string XmlizedString = null;
		MemoryStream memoryStream = new MemoryStream();
		XmlSerializer xs = new XmlSerializer(pObject.GetType());
		XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, System.Text.Encoding.UTF8);
		xs.Serialize(xmlTextWriter, pObject);
		memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
		XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
		return XmlizedString;
	}
	
	public object DeserializeObject(string pXmlizedString ,System.Type type)
	{
		XmlSerializer xs = new XmlSerializer(type);
		MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));

		XmlTextReader xmlTextReader = new XmlTextReader(memoryStream);
		// A null resolver keeps the reader from fetching external DTDs or entities, and only
		// significant whitespace is passed to the serializer.
		xmlTextReader.XmlResolver = null;
		xmlTextReader.WhitespaceHandling = WhitespaceHandling.Significant;
		xmlTextReader.Normalization = true;
		return xs.Deserialize(xmlTextReader);
	}
}
