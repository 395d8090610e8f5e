// Stand-in for Unity's UnityEngine.WWWForm (engine not available here).
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;

namespace UnityEngine
{
    /// <summary>
    /// Form fields for UnityWebRequest.Post: url-encoded, or multipart/form-data once binary data is added.
    /// </summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private readonly List<BinaryField> _files = new List<BinaryField>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            _files.Add(new BinaryField { Name = fieldName, Contents = contents, FileName = fileName });
        }

        /// <summary>
        /// This is not in Unity's public API. It gives url-encoded content when no binary data was
        /// added; otherwise it gives multipart content with each file as an octet-stream part.
        /// </summary>
        internal HttpContent CreateContent()
        {
            if (_files.Count == 0)
            {
                return new FormUrlEncodedContent(_fields);
            }
            var multipart = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> field in _fields)
            {
                multipart.Add(new StringContent(field.Value ?? string.Empty), field.Key);
            }
            foreach (BinaryField file in _files)
            {
                var part = new ByteArrayContent(file.Contents);
                part.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                multipart.Add(part, file.Name, file.FileName);
            }
            return multipart;
        }

        private class BinaryField
        {
            public string Name;
            public byte[] Contents;
            public string FileName;
        }
    }
}
