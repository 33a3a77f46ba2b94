using System.Collections.Generic;
using Xamarin.Forms;

namespace Care_Logger.Views
{
    /// <summary>
    /// One tappable area of the body map: a box over the picture holding the area's id, name and
    /// the service user's notes for it.
    /// </summary>
    public class bodymapobject : BoxView
    {
        int m_nIndex;
        int m_nAreaId;
        string m_szAreaName = "";
        List<NoteItem> m_Notes = new List<NoteItem>();

        public bodymapobject(int index)
        {
            m_nIndex = index;
        }

        public void setAreaId(int areaId)
        {
            m_nAreaId = areaId;
        }

        public int getAreaId()
        {
            return m_nAreaId;
        }

        public void setAreaName(string areaName)
        {
            m_szAreaName = areaName;
        }

        public string getAreaName()
        {
            return m_szAreaName;
        }

        public void setNoteItems(List<NoteItem> notes)
        {
            m_Notes = notes ?? new List<NoteItem>();
        }

        public List<NoteItem> getNoteItems()
        {
            return m_Notes;
        }

        public void setEnable(bool enable)
        {
            IsEnabled = enable;
        }
    }

    /// <summary>
    /// A body-map note: its area, text and id, the comments last shown for it, and the entry
    /// box the notes page gives it for a new comment.
    /// </summary>
    public class NoteItem
    {
        int m_nAreaId;
        string m_szNote;
        int m_nNoteId;
        string m_szLastComment = "";
        public Entry edt;

        public NoteItem(int areaId, string note, int noteId)
        {
            m_nAreaId = areaId;
            m_szNote = note;
            m_nNoteId = noteId;
        }

        public string getNote()
        {
            return m_szNote;
        }

        public int getNoteId()
        {
            return m_nNoteId;
        }

        public void setLastComment(string comment)
        {
            m_szLastComment = comment;
        }
    }
}
