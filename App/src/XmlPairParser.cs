/*
 * Reads and writes an XML element holding two optional children, a text element and a named vector
 * element. The constructor checks for the expected element name, dispatches each child by its tag
 * name to an action that builds the child from the same reader, and then skips past the element.
 * WriteXml emits the same element name with both children, and equality compares the two children.
 */
using System;
using System.Collections.Generic;
using System.Xml;

internal sealed class XmlPairParser : XmlSerializable
{
    private XmlTextElement first;
    private NamedVectorElement second;

    public XmlPairParser( XmlReader reader )
    {
        if ( reader == null )
        {
            throw new ArgumentNullException( ResourceStrings4.GetString( -194549974 ) );
        }

        XmlSerializable.ExpectElement( reader, ResourceStrings4.GetString( -194549979 ) );
        // Each action builds its child from the reader's current position; a child that is absent
        // leaves its field null.
        XmlSerializable.ReadElements( reader, new Dictionary< string, Action >
        {
            { ResourceStrings4.GetString( -194549965 ), () => SetFirst( new XmlTextElement( reader ) ) },
            { ResourceStrings4.GetString( -194550708 ), () => SetSecond( new NamedVectorElement( reader ) ) }
        } );
        // Moves the reader past the remainder of this element so the caller resumes at the next
        // sibling.
        reader.Skip();
    }

    public XmlTextElement GetFirst()
    {
        return first;
    }

    public void SetFirst( XmlTextElement value )
    {
        first = value;
    }

    public NamedVectorElement GetSecond()
    {
        return second;
    }

    public void SetSecond( NamedVectorElement value )
    {
        second = value;
    }

    public override void WriteXml( XmlWriter writer )
    {
        if ( writer == null )
        {
            throw new ArgumentNullException( ResourceStrings4.GetString( -194549951 ) );
        }

        // Uses the same element name that the constructor expects, so written output can be read
        // back.
        writer.WriteStartElement( ResourceStrings4.GetString( -194549979 ) );
        XmlSerializable.WriteXmlObject( writer, GetFirst() );
        XmlSerializable.WriteXmlObject( writer, GetSecond() );
        writer.WriteEndElement();
    }

    public override bool Equals( object obj )
    {
        XmlPairParser other = obj as XmlPairParser;
        // ReferenceEquals avoids calling the overloaded == on this type, which would recurse back
        // into Equals.
        if ( ReferenceEquals( other, null ) )
        {
            return false;
        }

        // Compares the children with their own == operators, in the same way as the two fields are
        // stored.
        return other.GetFirst() == GetFirst() && other.GetSecond() == GetSecond();
    }

    public override int GetHashCode()
    {
        // A null child counts as 0, so a pair with both children null hashes to 0.
        int firstHash = GetFirst() == null ? 0 : GetFirst().GetHashCode();
        int secondHash = GetSecond() == null ? 0 : GetSecond().GetHashCode();
        return firstHash ^ secondHash;
    }

    public static bool operator ==( XmlPairParser left, XmlPairParser right )
    {
        if ( ReferenceEquals( left, null ) )
        {
            // Two nulls are equal, while null and non-null are not; a non-null left operand defers
            // to Equals.
            return ReferenceEquals( right, null );
        }

        return left.Equals( right );
    }

    public static bool operator !=( XmlPairParser left, XmlPairParser right )
    {
        return !( left == right );
    }
}
