/*
 * Stores and loads text files under Unity's persistent data path, with Cache and Data subfolders
 * created by SetUp. WriteFile encrypts the text with ABEncrypt before writing, and ReadFile
 * decrypts with the same key, so the two must be used as a pair. Each method takes a file name and
 * an optional folder; without a folder it uses the persistent data root, or the Cache folder for
 * CleanCacheFolder.
 */
using UnityEngine;
using System.IO;
using System;

/// <summary>
/// ローカル保存用Fileを管理するクラス
/// </summary>
public class LocalSaveData {
	public const string ACCOUNT_FILE_NAME = "account.txt";
	public const string PURCHASE_INFO_FILE_NAME = "receipt.dat";

	/// <summary>
	/// The path is read once, when the class is first used, and both subfolder paths are built from
	/// it by joining with "/".
	/// </summary>
	public static readonly string PersistentDataPath = Application.persistentDataPath;
	public static readonly string CacheDataPath = PersistentDataPath + "/Cache";
	public static readonly string DataPath = PersistentDataPath + "/Data";

	/// <summary>
	/// Run this before writing into Cache or Data, since the write methods do not create missing
	/// folders.
	/// </summary>
	public static void SetUp(){
		if( !Directory.Exists(CacheDataPath)){
			Directory.CreateDirectory(CacheDataPath);
		}
		
		if( !Directory.Exists(DataPath)){
			Directory.CreateDirectory(DataPath);
		}
	}
	
	public static bool IsFileExists(string file_name,string file_path = null){
		if( string.IsNullOrEmpty(file_path)){
			file_path = PersistentDataPath;
		}	
		if( File.Exists(OKUtility.PathCombine(file_path,file_name))){
			return true;
		}	
		return false;
	}

	public static bool IsFolderExists(string folder_path = null){
		if( string.IsNullOrEmpty(folder_path)){
			folder_path = PersistentDataPath;
		}	
		if( Directory.Exists(folder_path)){
			return true;
		}	
		return false;
	}

	public static bool WriteFile(string file_name, string write_data, string file_path = null){
		if( string.IsNullOrEmpty(file_path)){
			file_path = PersistentDataPath;
		}	
		try{
			// Errors are logged and reported as false instead of being thrown.
			File.WriteAllText(OKUtility.PathCombine(file_path,file_name),ABEncrypt.EncryptString(write_data,"ENCRYPTION_KEY_PLACEHOLDER"));
			return true;
		}catch(Exception e){
			Debug.Log("SaveLoad/WriteReceiptSaveFile/Exception=[" + e.ToString() +"]");
		}		
		return false;
	}
	
	public static string ReadFile(string file_name, string file_path = null){
		if( string.IsNullOrEmpty(file_path)){
			file_path = PersistentDataPath;
		}	

		if( !IsFileExists(file_name,file_path)){
			return null;
		}
	
		
		// A missing file and a read or decryption failure both return null, so callers cannot tell
		// them apart.
		try{

				String enc_text = File.ReadAllText(OKUtility.PathCombine(file_path,file_name));

				String save_text = ABEncrypt.DecryptString(enc_text,"ENCRYPTION_KEY_PLACEHOLDER");
				
				return save_text;
		}catch(Exception e){
			Debug.Log("SaveLoad/ReadReceiptFile/Exception=[" + e.ToString() +"]");
		}		

		return null;
	}
	
	public static bool DeleteFile(string file_name ,string file_path = null){
		if( string.IsNullOrEmpty(file_path)){
			file_path = PersistentDataPath;
		}	

		if( !IsFileExists(file_name,file_path)){
			return false;
		}
		// Unlike in WriteFile and ReadFile, exceptions from File.Delete are not caught here.
		File.Delete(OKUtility.PathCombine(file_path,file_name));

		return true;
	}

	public static void CleanCacheFolder(string folder_path = null){
		if( string.IsNullOrEmpty(folder_path)){
			folder_path = CacheDataPath;
		}	

		if( !IsFolderExists(folder_path)){
			return;
		}
		// Files in every subfolder are deleted, but the folders themselves stay in place.
		string[] files = Directory.GetFiles(folder_path,"*",System.IO.SearchOption.AllDirectories);
		foreach( string file in files){
			File.Delete(file);
		}
	}
}
