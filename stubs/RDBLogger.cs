// Stand-in for the RDBLogger assembly, with only what RdbWebUseCalc uses: a writer of diagnostic messages,
// one line each, to a TextWriter.
using System.IO;

namespace RDBLogger
{
    public class RDBMessageType
    {
        public enum RDBMessageTypeEnum { INFO, WARNING, ERROR }
    }

    public class RDBDiaMessage
    {
        public RDBMessageType.RDBMessageTypeEnum Type;
        public string Title;
        public int Code;
        public int Level;
        public string Text;

        public RDBDiaMessage(RDBMessageType.RDBMessageTypeEnum Type, string Title, int Code, int Level, string Text)
        {
            this.Type = Type;
            this.Title = Title;
            this.Code = Code;
            this.Level = Level;
            this.Text = Text;
        }
    }

    public class RDBDiaWriter
    {
        TextWriter writer;

        public RDBDiaWriter(TextWriter pWriter)
        {
            writer = pWriter;
        }

        public void WriteLog(RDBDiaMessage Message)
        {
            writer.WriteLine(Message.Type + " " + Message.Title + ": " + Message.Text);
        }
    }
}
