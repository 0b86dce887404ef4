/*
 * Holds the codec and quality for AVI output and saves them as one XML element with two
 * attributes. ReadXml reads back the same element and attribute names that WriteXml writes.
 */
using SharpAvi;
using SharpAvi.Output;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace evveTix.Video
{
  [Serializable]
	public sealed class AviEncodingSettings : IXmlSerializable
	{
		private FourCC videoCodec;
    private int videoEncodingQuality;

    public AviEncodingSettings()
    {
      // Defaults to the first codec in the encoder's preference list at quality 70.
      VideoCodec = SharpAvi.Codecs.Mpeg4VcmVideoEncoder.DefaultCodecPreference[0];
      VideoEncodingQuality = 70;
    }

    public FourCC VideoCodec
    {
      get { return videoCodec; }
      set { videoCodec = value; }
    }

    public int VideoEncodingQuality
    {
      get { return videoEncodingQuality; }
      set
      {
        // Quality is checked for every assignment, including values read from XML.
        if (value < 1 || value > 100) throw new ArgumentOutOfRangeException("Video encoding quality must be within [1, 100].");
        videoEncodingQuality = value;
      }
    }


    #region IXmlSerializable Members

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // Any exception is caught here, so values already assigned stay set and the rest keep their
      // previous values.
      try
      {
        reader.ReadStartElement(ResourceStrings4.GetString(-194603141));
        // Each attribute is optional, and a missing one keeps the current value, such as the
        // constructor default. The codec is read as a long and narrowed to uint to match how
        // WriteXml stores it.
        if (reader.MoveToAttribute(ResourceStrings4.GetString(-194603131))) VideoCodec = (uint)reader.ReadContentAsLong();
        if (reader.MoveToAttribute(ResourceStrings4.GetString(-194603114))) VideoEncodingQuality = reader.ReadContentAsInt();
      }
      catch { }
    }

    public void WriteXml(XmlWriter writer)
    {
      // The element and attribute keys must stay identical to those in ReadXml for a round trip to
      // work.
      writer.WriteStartElement(ResourceStrings4.GetString(-194603141));
      writer.WriteStartAttribute(ResourceStrings4.GetString(-194603131));
      writer.WriteValue((uint)VideoCodec);
      writer.WriteEndAttribute();
      writer.WriteStartAttribute(ResourceStrings4.GetString(-194603114));
      writer.WriteValue(VideoEncodingQuality);
      writer.WriteEndAttribute();
      writer.WriteEndElement();
    }

    #endregion


  }
}
