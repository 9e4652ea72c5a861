/*
 * Holds a file name, md5 string and length, set once by the constructor; private setters block
 * outside changes.
 */
using System.Security.Cryptography;
using com.game.manager;
using UnityEngine;

public class AssetFileDes
{
	public string fileName {get;private set;}
	
	public string md5 {get;private set;}
	
	public int length {get;private set;}
	
	public AssetFileDes(string fileName, string md5, int length)
	{
		this.fileName = fileName;
		this.md5 = md5;
		this.length = length;
	}
}
