// Stands in for HandyControl's GrowlInfo: what a Growl notice shows and for how many seconds.
namespace HandyControl.Data
{
    public class GrowlInfo
    {
        public string Message { get; set; }

        public int WaitTime { get; set; } = 6;
    }
}
