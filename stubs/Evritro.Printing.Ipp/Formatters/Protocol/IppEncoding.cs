// Stand-in for the maker's IPP library: RFC 8010 message encoding and decoding.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Attribute.ValueTag;

namespace Evritro.Printing.Ipp.Formatters.Protocol
{
    internal static class IppEncoding
    {
        /// <summary>
        /// Header and attributes up to end-of-attributes-tag. Attributes are written group by group,
        /// the groups in the order they first appear.
        /// </summary>
        public static byte[] Encode(Version version, short code, int requestId, IEnumerable<IppAttribute> attributes)
        {
            var stream = new MemoryStream();
            stream.WriteByte((byte)version.Major);
            stream.WriteByte((byte)version.Minor);
            WriteInt16(stream, code);
            WriteInt32(stream, requestId);
            foreach (var group in (attributes ?? Enumerable.Empty<IppAttribute>()).GroupBy(a => a.GroupTag))
            {
                stream.WriteByte((byte)group.Key);
                foreach (var attribute in group)
                {
                    if (attribute.Values.Count == 0)
                        WriteHeader(stream, IppAttributeTag.NoValue, attribute.Name, Array.Empty<byte>());
                    for (var i = 0; i < attribute.Values.Count; i++)
                        WriteValue(stream, attribute.Values[i], i == 0 ? attribute.Name : "");
                }
            }
            stream.WriteByte((byte)IppAttributeTag.EndOfAttributes);
            return stream.ToArray();
        }

        /// <summary>
        /// Decodes the header and attributes; returns the offset of the data that follows them.
        /// </summary>
        public static int Decode(byte[] data, out Version version, out short code, out int requestId, out IppAttributeCollection attributes)
        {
            if (data.Length < 9)
                throw new IppException(IppStatusCode.ClientErrorBadRequest, "IPP message is too short");

            version = new Version(data[0], data[1]);
            code = BinaryPrimitives.ReadInt16BigEndian(data.AsSpan(2));
            requestId = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(4));
            attributes = new IppAttributeCollection();

            var position = 8;
            var group = IppAttributeTag.Operation;
            IppAttribute current = null;
            try
            {
                while (true)
                {
                    var tag = (IppAttributeTag)data[position++];
                    if (tag == IppAttributeTag.EndOfAttributes)
                        return position;
                    if (tag.IsDelimiter())
                    {
                        group = tag;
                        current = null;
                        continue;
                    }

                    var (name, value) = ReadHeader(data, ref position);
                    var decoded = tag == IppAttributeTag.BegCollection ? ReadCollection(data, ref position, group) : DecodeValue(tag, value);
                    if (name.Length > 0 || current == null)
                    {
                        current = new IppAttribute(group, tag, name, decoded);
                        attributes.Add(current);
                    }
                    else
                    {
                        current.Values.Add(decoded);
                    }
                }
            }
            catch (IndexOutOfRangeException e)
            {
                throw new IppException(IppStatusCode.ClientErrorBadRequest, "IPP message is truncated", e);
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new IppException(IppStatusCode.ClientErrorBadRequest, "IPP message is truncated", e);
            }
        }

        private static CollectionValue ReadCollection(byte[] data, ref int position, IppAttributeTag group)
        {
            var members = new List<MemberName>();
            while (true)
            {
                var tag = (IppAttributeTag)data[position++];
                var (_, value) = ReadHeader(data, ref position);
                if (tag == IppAttributeTag.EndCollection)
                    return new CollectionValue(members);
                if (tag == IppAttributeTag.MemberAttrName)
                {
                    members.Add(new MemberName(group, Encoding.UTF8.GetString(value)));
                    continue;
                }
                if (members.Count == 0)
                    throw new IppException(IppStatusCode.ClientErrorBadRequest, "Collection value without member name");
                members[^1].Values.Add(tag == IppAttributeTag.BegCollection ? ReadCollection(data, ref position, group) : DecodeValue(tag, value));
            }
        }

        private static IppAttributeValue DecodeValue(IppAttributeTag tag, byte[] value)
        {
            switch (tag)
            {
                case IppAttributeTag.Integer when value.Length == 4:
                    return new Integer(BinaryPrimitives.ReadInt32BigEndian(value));
                case IppAttributeTag.Enum when value.Length == 4:
                    return new Attribute.Value.Enum(BinaryPrimitives.ReadInt32BigEndian(value));
                case IppAttributeTag.Boolean when value.Length == 1:
                    return new Attribute.Value.Boolean(value[0] != 0);
                case IppAttributeTag.Resolution when value.Length == 9:
                    return new Resolution(BinaryPrimitives.ReadInt32BigEndian(value), BinaryPrimitives.ReadInt32BigEndian(value.AsSpan(4)), value[8]);
                case IppAttributeTag.Keyword:
                    return new Keyword(Encoding.UTF8.GetString(value));
                case >= IppAttributeTag.TextWithoutLanguage and <= IppAttributeTag.MemberAttrName:
                    return new Text(tag, Encoding.UTF8.GetString(value));
                default:
                    return new OctetString(tag, value);
            }
        }

        private static void WriteValue(Stream stream, IppAttributeValue value, string name)
        {
            if (value is CollectionValue collection)
            {
                WriteHeader(stream, IppAttributeTag.BegCollection, name, Array.Empty<byte>());
                foreach (var member in collection.Members)
                {
                    WriteHeader(stream, IppAttributeTag.MemberAttrName, "", Encoding.UTF8.GetBytes(member.Name));
                    foreach (var memberValue in member.Values)
                        WriteValue(stream, memberValue, "");
                }
                WriteHeader(stream, IppAttributeTag.EndCollection, "", Array.Empty<byte>());
                return;
            }

            WriteHeader(stream, value.Tag, name, EncodeValue(value));
        }

        private static byte[] EncodeValue(IppAttributeValue value)
        {
            switch (value)
            {
                case Integer integer:
                    var bytes = new byte[4];
                    BinaryPrimitives.WriteInt32BigEndian(bytes, integer.Value);
                    return bytes;
                case Attribute.Value.Boolean boolean:
                    return new[] { (byte)(boolean.Value ? 1 : 0) };
                case Resolution resolution:
                    var res = new byte[9];
                    BinaryPrimitives.WriteInt32BigEndian(res, resolution.CrossFeed);
                    BinaryPrimitives.WriteInt32BigEndian(res.AsSpan(4), resolution.Feed);
                    res[8] = resolution.Units;
                    return res;
                case Text text:
                    return Encoding.UTF8.GetBytes(text.Value ?? "");
                case OctetString octets:
                    return octets.Value;
                default:
                    throw new NotSupportedException($"Cannot encode value {value.GetType().Name}");
            }
        }

        private static void WriteHeader(Stream stream, IppAttributeTag tag, string name, byte[] value)
        {
            var nameBytes = Encoding.UTF8.GetBytes(name ?? "");
            stream.WriteByte((byte)tag);
            WriteInt16(stream, (short)nameBytes.Length);
            stream.Write(nameBytes);
            WriteInt16(stream, (short)value.Length);
            stream.Write(value);
        }

        private static (string name, byte[] value) ReadHeader(byte[] data, ref int position)
        {
            var nameLength = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(position));
            var name = Encoding.UTF8.GetString(data, position + 2, nameLength);
            position += 2 + nameLength;
            var valueLength = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(position));
            var value = data.AsSpan(position + 2, valueLength).ToArray();
            position += 2 + valueLength;
            return (name, value);
        }

        private static void WriteInt16(Stream stream, short value)
        {
            Span<byte> bytes = stackalloc byte[2];
            BinaryPrimitives.WriteInt16BigEndian(bytes, value);
            stream.Write(bytes);
        }

        private static void WriteInt32(Stream stream, int value)
        {
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            stream.Write(bytes);
        }
    }
}
