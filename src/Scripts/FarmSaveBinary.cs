/*
 * Turns a JSON save string into an authenticated, encrypted binary file and back, and manages
 * where a farm's save files live. Encode wraps EncodePayload (a header, SHA-256 checksum and
 * Deflate stream) in AES-CBC plus an HMAC-SHA256 tag. Decode checks the outer layout and tag
 * before decrypting, then DecodePayload verifies the inner checksum. FarmSaveProfile reads integer
 * settings through PlayerPrefs and archives the existing save files before starting a new farm.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
namespace Meltatix {
    public static class FarmSaveBinary {
        /// <summary>
        /// Limit caps both the raw JSON and the inner payload at 8 MiB; the outer file may exceed
        /// it by up to 1024 bytes of framing.
        /// </summary>
        const int Magic=0x42534843, Version=1, Limit=8*1024*1024, EncryptedMagic=0x45534843;
        /// <summary>
        /// AES uses the 32 bytes at offset 0 and HMAC the 32 bytes at offset 32, so the two keys
        /// are separate slices of one decoded block.
        /// </summary>
        static byte[] Key(int offset){byte[] material=Convert.FromBase64String("6BDEy9ygItrkShHlESTM0xZskW6awhndVlNl9o7iLpmH8fVoGNro8GGi53kebOB3z5nq0DGcZRYrk1B9dtWoEA==");byte[] key=new byte[32];Buffer.BlockCopy(material,offset,key,0,32);return key;}
        /// <summary>
        /// Output layout is magic(4), version(4), IV(16), cipher length(4), cipher, then a 32-byte
        /// HMAC over every byte before it, giving 60 bytes of framing. A fresh IV per call makes
        /// identical JSON encrypt differently.
        /// </summary>
        public static byte[] Encode(string json){byte[] raw=EncodePayload(json);using(Aes aes=Aes.Create()){aes.Key=Key(0);aes.Mode=CipherMode.CBC;aes.Padding=PaddingMode.PKCS7;aes.GenerateIV();byte[] cipher;using(ICryptoTransform encryptor=aes.CreateEncryptor())cipher=encryptor.TransformFinalBlock(raw,0,raw.Length);using(MemoryStream ms=new MemoryStream()){using(BinaryWriter bw=new BinaryWriter(ms)){bw.Write(EncryptedMagic);bw.Write(Version);bw.Write(aes.IV);bw.Write(cipher.Length);bw.Write(cipher);bw.Flush();byte[] body=ms.ToArray();using(HMACSHA256 hmac=new HMACSHA256(Key(32)))bw.Write(hmac.ComputeHash(body));bw.Flush();return ms.ToArray();}}}}
        /// <summary>
        /// The 76-byte minimum is 60 bytes of framing plus one 16-byte AES block. The tag is
        /// checked before decryption, and every byte is compared without stopping early, so time
        /// does not depend on where the first mismatch falls.
        /// </summary>
        public static string Decode(byte[] bytes){if(bytes==null||bytes.Length<76||bytes.Length>Limit+1024)throw new InvalidDataException("Invalid protected save");using(MemoryStream ms=new MemoryStream(bytes))using(BinaryReader br=new BinaryReader(ms)){if(br.ReadInt32()!=EncryptedMagic||br.ReadInt32()!=Version)throw new InvalidDataException("Unsupported protected save");byte[] iv=br.ReadBytes(16);int cipherLength=br.ReadInt32();if(cipherLength<16||cipherLength%16!=0||cipherLength!=bytes.Length-60)throw new InvalidDataException("Invalid protected save");using(HMACSHA256 hmac=new HMACSHA256(Key(32))){byte[] expected=hmac.ComputeHash(bytes,0,bytes.Length-32);int difference=0;for(int i=0;i<32;i++)difference|=expected[i]^bytes[bytes.Length-32+i];if(difference!=0)throw new InvalidDataException("Save authentication failed");}byte[] cipher=br.ReadBytes(cipherLength);using(Aes aes=Aes.Create()){aes.Key=Key(0);aes.IV=iv;aes.Mode=CipherMode.CBC;aes.Padding=PaddingMode.PKCS7;using(ICryptoTransform decryptor=aes.CreateDecryptor())return DecodePayload(decryptor.TransformFinalBlock(cipher,0,cipher.Length));}}}
        /// <summary>
        /// The header (magic, version, length, hash) is 44 bytes and is left uncompressed; only the
        /// JSON that follows it is deflated. The writer is left open so the Deflate stream can
        /// append to the same buffer.
        /// </summary>
        static byte[] EncodePayload(string json){byte[] raw=Encoding.UTF8.GetBytes(json);if(raw.Length>Limit)throw new InvalidDataException("Save too large");using(MemoryStream ms=new MemoryStream()){using(BinaryWriter bw=new BinaryWriter(ms,Encoding.UTF8,true)){bw.Write(Magic);bw.Write(Version);bw.Write(raw.Length);using(SHA256 sha=SHA256.Create())bw.Write(sha.ComputeHash(raw));}using(DeflateStream deflate=new DeflateStream(ms,CompressionLevel.Optimal,true))deflate.Write(raw,0,raw.Length);return ms.ToArray();}}
        /// <summary>
        /// Reads exactly n decompressed bytes, looping because Read may return fewer. Any extra
        /// byte is rejected. The strict UTF-8 decoder throws on invalid sequences instead of
        /// replacing them.
        /// </summary>
        static string DecodePayload(byte[] bytes){if(bytes.Length>Limit||bytes.Length<44)throw new InvalidDataException("Invalid save size");using(MemoryStream ms=new MemoryStream(bytes))using(BinaryReader br=new BinaryReader(ms)){if(br.ReadInt32()!=Magic||br.ReadInt32()!=Version)throw new InvalidDataException("Unsupported save format");int n=br.ReadInt32();if(n<0||n>Limit)throw new InvalidDataException("Invalid save length");byte[] expected=br.ReadBytes(32),raw=new byte[n];int at=0;using(DeflateStream deflate=new DeflateStream(ms,CompressionMode.Decompress,true)){while(at<n){int read=deflate.Read(raw,at,n-at);if(read==0)throw new InvalidDataException("Truncated save");at+=read;}if(deflate.ReadByte()!=-1)throw new InvalidDataException("Oversized save");}using(SHA256 sha=SHA256.Create()){byte[] actual=sha.ComputeHash(raw);for(int i=0;i<32;i++)if(expected[i]!=actual[i])throw new InvalidDataException("Save checksum mismatch");}return new UTF8Encoding(false,true).GetString(raw);}}
    }
    public sealed class FarmSaveProfile {
        const string Prefix="Meltatix.Strength.v1.";
        public string SavePath{get;}
        public string LegacySavePath{get;}
        public bool Isolated{get;}
        public FarmSaveProfile(){SavePath=Path.Combine(Application.persistentDataPath,"farm-save-v2.sav");LegacySavePath=Path.Combine(Application.persistentDataPath,"farm-save-v1.json");}
        /// <summary>
        /// True if either format or either one's .bak copy exists.
        /// </summary>
        public bool HasSave=>File.Exists(SavePath)||File.Exists(SavePath+".bak")||File.Exists(LegacySavePath)||File.Exists(LegacySavePath+".bak");
        public int GetInt(string name,int fallback){return PlayerPrefs.GetInt(Prefix+name,fallback);}
        public void SetInt(string name,int value){PlayerPrefs.SetInt(Prefix+name,value);}
        public void Flush(){if(!Isolated)PlayerPrefs.Save();}
        /// <summary>
        /// Every existing file is copied into a new archive folder named with a 32-hex-digit GUID
        /// before any file is deleted, so a failed copy leaves the originals in place. Coins, Level
        /// and BoxLevel are then reset and saved.
        /// </summary>
        public void StartNewFarm(){if(HasSave){string dir=Path.Combine(Path.GetDirectoryName(SavePath),"SaveArchives",Guid.NewGuid().ToString("N"));Directory.CreateDirectory(dir);foreach(string path in new[]{SavePath,SavePath+".bak",LegacySavePath,LegacySavePath+".bak"})if(File.Exists(path))File.Copy(path,Path.Combine(dir,Path.GetFileName(path)));foreach(string path in new[]{SavePath,SavePath+".bak",LegacySavePath,LegacySavePath+".bak"})if(File.Exists(path))File.Delete(path);}SetInt("Coins",0);SetInt("Level",1);SetInt("BoxLevel",0);Flush();}
    }
}
