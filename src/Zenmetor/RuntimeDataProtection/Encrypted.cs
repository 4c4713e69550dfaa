using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zenmetor.RuntimeDataProtection.Internal;
using Zenmetor.RuntimeDataProtection.Serialization;

namespace Zenmetor.RuntimeDataProtection
{
    /// <summary>
    /// <para>Classes of this type always store encrypted data in memory and
    /// keep it encrypted. The data is decrypted only while assignign or
    /// reading the value. While decrypted data is actively stored in memory,
    /// it is always overwritten in memory after the operation is finished.</para>
    /// <para>Due to the way the data is internally represented, strings
    /// are not stored directly using string-type instances. To convert to and
    /// from strings, use the out-of-band ToString() and Parse()
    /// methods. Example:</para>
    /// <code>if( str == encString.ToString() ) ...</code>
    /// <code>Encrypted&lt;string&gt; encString = Encrypted&lt;string&gt;.Parse( str );</code>
    /// <para>Generally speaking, use the Encrypted&lt;T&gt; wrapper only whenever the data needs to
    /// be protected in memory. It generates a certain overhead due to the cryptography being used.</para>
    /// </summary>
    [Serializable]
    public class Encrypted<T>
        : ICloneable
        , IXmlSerializable
        , ISerializable
    {
        private EncryptedData data;


        public Encrypted()
            : this( default( T ) )
        {
            ;
        }

        public Encrypted( T value )
        {
            this.data = new EncryptedData();
            this.Set( value );
        }

        /// <summary>
        /// Reads the plain value stored under "data" by GetObjectData and encrypts it again. The
        /// key must match in both places.
        /// </summary>
        public Encrypted( SerializationInfo info, StreamingContext context )
            : this( (T)info.GetValue( "data", typeof( T ) ) )
        {
            ;
        }

        private Encrypted( Encrypted<T> other )
        {
            // Copies the encrypted data directly without decrypting it through Get.
            this.data = other.data.Clone();
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion

        public void Set( T value )
        {
            // A null value clears the data. Get then sees a length of 0 and returns default(T).
            if( ReferenceEquals( value, null ) )
            {
                data.Reset();
                return;
            }

            MemoryStream ms = new MemoryStream();
            ms.Seek( 0, SeekOrigin.Begin );
            ms.SetLength( 0 );

            SpecializedSerializer serializer = new SpecializedSerializer();
            serializer.Serialize( ms, value );

            // GetBuffer hands back the stream's own array, so clearing it wipes the plain
            // serialized bytes. The array can be longer than the data, so the real length is read
            // from ms.Length.
            byte[] serializedData = ms.GetBuffer();
            int serializedDataLength = (int)ms.Length;

            this.data.Set( serializedData, 0, serializedDataLength );
            Array.Clear( serializedData, 0, serializedDataLength );
        }

        public T Get()
        {
            int serializedDataLength = this.data.DataLength;
            if( serializedDataLength == 0 )
            {
                return default( T );
            }

            MemoryStream ms = new MemoryStream();
            ms.Seek( 0, SeekOrigin.Begin );
            // SetLength sizes the internal buffer while Position stays 0. The decrypted bytes are
            // written straight into that array, and Deserialize then reads them from the start.
            ms.SetLength( serializedDataLength );
            byte[] serializedData = ms.GetBuffer();

            this.data.Get( serializedData, 0, serializedDataLength );

            SpecializedSerializer serializer = new SpecializedSerializer();
            T value = (T)serializer.Deserialize( ms, typeof( T ) );
            Array.Clear( serializedData, 0, serializedDataLength );

            return value;
        }

        public Encrypted<T> Clone()
        {
            return new Encrypted<T>( this );
        }

        #region ISerializable Members

        public void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "data", this.Get() );
        }

        #endregion

        #region IXmlSerializable Members

        public void ReadXml( XmlReader reader )
        {
            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();

            // On an empty element ReadStartElement consumes the whole element, so there is no end
            // tag to read.
            if( isEmptyElement )
            {
                this.Set( default( T ) );
                return;
            }

            object data = reader.ReadContentAs( typeof( T ), null );
            this.Set( (T)data );

            reader.ReadEndElement();
        }

        public void WriteXml( XmlWriter writer )
        {
            T value = this.Get();

            // A null string is written as empty text instead of passing null to WriteValue.
            if( value == null && typeof( T ) == typeof( string ) )
            {
                writer.WriteValue( string.Empty );
            }
            else
            {
                writer.WriteValue( value );
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        #endregion

        public override string ToString()
        {
            T value = this.Get();

            if( ReferenceEquals( value, null ) )
            {
                return string.Empty;
            }

            return value.ToString();
        }

        public static Encrypted<T> Parse( string s )
        {
            if( ReferenceEquals( s, null ) )
            {
                throw new ArgumentNullException( "s" );
            }

            // Converts with the current culture and throws when s cannot be converted to T.
            T value = (T)Convert.ChangeType( s, typeof( T ) );

            return new Encrypted<T>( value );
        }

        public static implicit operator Encrypted<T>( T value )
        {
            return new Encrypted<T>( value );
        }

        public static implicit operator T( Encrypted<T> encryptedValue )
        {
            // A null wrapper converts to default(T) instead of throwing.
            return ( encryptedValue != null ) ? encryptedValue.Get() : default( T );
        }
    }
}
