using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class WhiteboardPageInfo
{
    public int Id;
    public string Name;
    public Texture2D BackgroundTexture;

    /// <summary>
    /// Layout: a 4-byte name length in BitConverter byte order, the UTF-8 name, the 4-byte Id, then
    /// PNG bytes up to the end. For the name "Ab" that is 4 + 2 + 4 bytes before the image.
    /// </summary>
    public List<byte> Serialize()
    {
        List<byte> resultBytes = new List<byte>();

        // Сериализация имени
        byte[] nameBytes = Encoding.UTF8.GetBytes(Name);
        resultBytes.AddRange(BitConverter.GetBytes(nameBytes.Length)); // Данные о длине имени
        resultBytes.AddRange(nameBytes); // Само имя
        resultBytes.AddRange(BitConverter.GetBytes(Id));

        // Сериализация текстуры
        byte[] textureBytes = BackgroundTexture.EncodeToPNG(); // Используем PNG для сохранения всех данных текстуры
        resultBytes.AddRange(textureBytes); // Сама текстура

        return resultBytes;
    }

    public void Deserialize(byte[] data, int offset)
    {
        // Десериализация имени
        int nameLength = BitConverter.ToInt32(data, offset);
        offset += sizeof(int);

        string name = Encoding.UTF8.GetString(data, offset, nameLength);
        offset += nameLength;

        // Десериализация идентификатора
        int id = BitConverter.ToInt32(data, offset);
        offset += sizeof(int);

        // Десериализация текстуры
        byte[] textureBytes = new byte[data.Length - offset];
        Buffer.BlockCopy(data, offset, textureBytes, 0, textureBytes.Length);

        // The 10x10 size does not matter, because LoadImage resizes the texture to the decoded
        // image.
        Texture2D texture = new Texture2D(10, 10, TextureFormat.RGBA32, false);
        texture.LoadImage(textureBytes); // Загрузка текстуры из массива байтов
        texture.Apply();

        // Присваивание десериализованных значений объекту
        this.Id = id;
        this.Name = name;
        this.BackgroundTexture = texture;
    }
}
