using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using VelvaVio.ViewModel;

namespace VelvaVio
{
    /// <summary>
    /// Starts the program: the shared node managers first, then the main window, whose
    /// MainViewModel copies both managers.
    /// </summary>
    public partial class App : Application
    {
        public static App Instance { get; private set; }

        public TestWindow StartWindow { get; set; }
        public FSCNodeManager FSCNodeManager { get; set; }
        public PCCIV_NodeManager PCC4NodeManager { get; set; }

        /// <summary>
        /// Folder for generated and temporary files; made at start, since its users only check that
        /// it exists.
        /// </summary>
        public string CrashDirectory { get; set; }
        public bool CloseOffpagesMode { get; set; }
        public bool IsFactoryMode { get; set; }

        /// <summary>
        /// A field, since the undo actions take it by ref.
        /// </summary>
        public int UndoRedoIndex;

        /// <summary>
        /// The applied canvas actions by the undo index they were applied at: Undo reverts the one
        /// below the index, Redo applies the one at it again.
        /// </summary>
        public Dictionary<int, Command.Action> UndoRedoStack = new Dictionary<int, Command.Action>();

        /// <summary>
        /// Keeps an action about to be applied at the current index; the redo steps past it go.
        /// </summary>
        public void RecordAction(Command.Action action)
        {
            UndoRedoStack[UndoRedoIndex] = action;
            foreach (int step in UndoRedoStack.Keys.Where(k => k > UndoRedoIndex).ToList())
            {
                UndoRedoStack.Remove(step);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Instance = this;

            // A file given on the command line is opened once the main window has loaded.
            if (e.Args.Length > 0)
            {
                Properties["ArbitraryArgName"] = e.Args[0];
            }

            CrashDirectory = Path.Combine(Path.GetTempPath(), "VelvaVio");
            Directory.CreateDirectory(CrashDirectory);

            FSCNodeManager = new FSCNodeManager();
            PCC4NodeManager = new PCCIV_NodeManager();

            StartWindow = new TestWindow();
            MainWindow = StartWindow;
            StartWindow.Show();
        }
    }
}
