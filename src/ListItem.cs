/*
 * Holds a display text, a string value and an index for combo box entries. ToString returns the
 * text, which is what a ComboBox shows for each item.
 */
namespace CyreZo
{
    public class ListItem
    {
        public string m_strText;
        public string m_strValue;
        public int m_intValue;

        public ListItem()
        {
            m_strText = m_strValue = "";
            m_intValue = 0;
        }
        public ListItem(string strText, string strValue, int intValue)
        {
            m_strText = strText;
            m_strValue = strValue;
            m_intValue = intValue;
        }
        public override string ToString()
        {
            return m_strText;
        }
    }
}
