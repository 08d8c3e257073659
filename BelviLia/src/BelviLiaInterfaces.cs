/*
 * Declares callback delegates and two interfaces: a source of named FSCItem objects read and
 * written singly or in bulk, whose bulk calls take a ProgressReportCallback, and a byte-level
 * serial port contract that UsbCsWrapper and VcpCsWrapper implement.
 */
using System.Collections.Generic;

namespace BelviLia
{
  public delegate int InteractionRequestCallback(string caption, string message, string[] choices, int defaultChoice);

  public interface FSCItemSource
  {
    FSCItemDef ItemDef { get; }
    bool Local { get; }
    bool Dirty { get; set; }
    void PutItem(FSCItem item);
    void PutItems(IEnumerable<FSCItem> items, ProgressReportCallback callback);
    FSCItem GetItem(string name);
    IEnumerable<FSCItem> GetItems(IEnumerable<string> names, ProgressReportCallback callback);
    IEnumerable<string> GetItemNames();
  }

  public delegate void ProgressReportCallback(int SoFar, int Total);
  public delegate void StatusMessageCallback(string message);

  public interface FSCSerial
  {
      void OpenPort();
      void ClosePort();
      uint WriteToPort(byte[] yOut);
      /// <summary>
      /// Both implementations here return bytes up to and including a line feed (10).
      /// </summary>
      byte[] ReadFromPort();
      byte[] ReadAllFromPort();
  }
}
