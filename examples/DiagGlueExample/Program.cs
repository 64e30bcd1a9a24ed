namespace DiagGlueExample
{
    using System;

    /// <summary>
    /// Drives DiagGlue as the diagnostics GUI does: the kill flag, a channel's boot progress, a shared
    /// data item, the board-info EEPROM and the log, then Dispose.
    /// Usage: DiagGlueExample.exe channel [board-info record ...] (no records: reads all 8 slots)
    /// </summary>
    static class Program
    {
        static unsafe void Main(string[] args)
        {
            int chan = int.Parse(args[0]);
            string[] records = new string[args.Length - 1];
            Array.Copy(args, 1, records, 0, records.Length);
            DiagGlue glue = new DiagGlue();
            Console.WriteLine("InitThreads: {0}, kill: {1}", glue.InitThreads(), glue.SemGetKill());
            Console.WriteLine("KillThreads: {0}, kill: {1}", glue.KillThreads(), glue.SemGetKill());
            Console.WriteLine("SemSetKill(false): {0}, kill: {1}", glue.SemSetKill(false), glue.SemGetKill());
            Console.WriteLine("PlatformID: {0}", glue.GetPlatformID());
            int progress = glue.GetBootProgress(chan);
            Console.WriteLine("GetBootProgress({0}): {1}", chan, progress);
            int item = 0;
            Console.WriteLine("SetSharedData: {0}, GetSharedData: {1}", glue.SetSharedData(&item, progress + 1), glue.GetSharedData(&item));
            if (records.Length > 0)
                Console.WriteLine("SetBoardInfo: {0}", glue.SetBoardInfo(records, records.Length));
            bool ok = false;
            string[] info = glue.GetBoardInfo(ref ok, records.Length > 0 ? records.Length : 8);
            Console.WriteLine("GetBoardInfo: {0}", ok);
            foreach (string record in info)
                Console.WriteLine("  [{0}]", record);
            glue.reportInfoGUI("channel " + chan + " boot progress " + progress);
            glue.Dispose();
            Console.WriteLine("Dispose: kill semaphore closed: {0}", glue.ghKillSemaphore == null);
        }
    }
}
