/*
 * Loads function definitions and an optional block configuration from Access databases through OLE
 * DB, all within the constructor. GetFunctionDefs opens a definition file and reads its Funcs,
 * Inputs, Params and AuxOutputs tables. It then joins the child rows to each function on function
 * number, through generateInput, generateParam and generateAuxOut, to build template blocks. The
 * constructor loads such templates from pcc3data.mdb and pcc4data.mdb. Given a configuration path,
 * it copies a PCC3 template for each block-list row, applies the Constants rows to those copies
 * and orders them into ImportedConfig. Every column is read by position, not by name, so column
 * order in the databases matters.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace DraveZa_Library
{
    public class AccessDBReader
    {
        /// <summary>
        /// Template blocks from pcc3data.mdb; configuration rows are matched only against this list
        /// when blocks are built.
        /// </summary>
        public List<PCC3_Block> PCC3FunctionDefs = new List<PCC3_Block>();
        /// <summary>
        /// Template blocks from pcc4data.mdb, loaded the same way as the PCC3 ones; the
        /// configuration import here does not search them.
        /// </summary>
        public List<PCC3_Block> PCC4FunctionDefs = new List<PCC3_Block>();
        /// <summary>
        /// Configured blocks sorted by block number; it stays empty when no configuration path is
        /// given.
        /// </summary>
        public List<PCC3_Block> ImportedConfig = new List<PCC3_Block>();
        /// <summary>
        /// The Messages and QuickMessages tables of the configuration, kept as read; they remain
        /// new empty tables when the import is skipped.
        /// </summary>
        public DataTable ImportedPCC3ConfigMessages = new DataTable();
        public DataTable ImportedPCC3ConfigQuickMessages = new DataTable();

        public AccessDBReader(string pathtoConfigFile)
        {
            // BaseDirectory normally ends with a directory separator, so GetDirectoryName strips
            // only that separator and yields the application folder itself; the definition files
            // are looked up in its ItemDefs subfolder.
            var exePath = Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory);
            var folderPath = @"ItemDefs";
            var itemdefFolder = $@"{exePath}\{folderPath}";
            var itemdefName = @"\pcc3data.mdb";
            var itemdefPath = itemdefFolder + itemdefName;

            PCC3FunctionDefs = GetFunctionDefs(itemdefPath);

            itemdefName = @"\pcc4data.mdb";
            itemdefPath = itemdefFolder + itemdefName;

            PCC4FunctionDefs = GetFunctionDefs(itemdefPath);

            // An empty path skips the whole configuration import; the definition lists above are
            // loaded either way.
            if (pathtoConfigFile != "")
            {
                var myConnection = new OleDbConnection();

                // The ACE OLE DB 12.0 provider opens the Access file named by the path, which is
                // inserted into the connection string as given.
                myConnection.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + pathtoConfigFile + ";Persist Security Info=False;";

                myConnection.Open();

                var blockListSet     = new DataSet();
                var calibrationSet   = new DataSet();
                var constantsListSet = new DataSet();
                var messagesSet      = new DataSet();
                var quickMessageSet  = new DataSet();

                var blockListTable      = new DataTable();
                var calibrationTable    = new DataTable();
                var constantsListTable  = new DataTable();
                var ImportedMessages    = new DataTable();
                var ImportedQuickMessages = new DataTable();

                var blockListQuery     = "SELECT * FROM [Block List]";
                var calibrationQuery   = "SELECT * FROM [Calibration]";    
                var constantsListQuery = "SELECT * FROM [Constants]";    
                var messagesQuery      = "SELECT * FROM [Messages]";    
                var quickMessageQuery  = "SELECT * FROM [QuickMessages]";    

                var blockListDA      = new OleDbDataAdapter(blockListQuery, myConnection);
                var calibrationDA    = new OleDbDataAdapter(calibrationQuery, myConnection);
                var constantsListDA  = new OleDbDataAdapter(constantsListQuery, myConnection);
                var messagesDA       = new OleDbDataAdapter(messagesQuery, myConnection);
                var quickMessageDA   = new OleDbDataAdapter(quickMessageQuery, myConnection);

                // Each Fill places the query result in the first table of its own DataSet, so
                // Tables[0] holds that query's rows.
                blockListDA.Fill(blockListSet);
                blockListTable = blockListSet.Tables[0];

                calibrationDA.Fill(calibrationSet);
                calibrationTable = calibrationSet.Tables[0];

                constantsListDA.Fill(constantsListSet);
                constantsListTable = constantsListSet.Tables[0];

                messagesDA.Fill(messagesSet);
                ImportedMessages = messagesSet.Tables[0];

                quickMessageDA.Fill(quickMessageSet);
                ImportedQuickMessages = quickMessageSet.Tables[0];

                Dictionary<uint, PCC3_Block> blockDict = new Dictionary<uint, PCC3_Block>();

                // For each block-list row, column 1 holds the function number and column 0 the
                // block number. A matching template is deep-copied so that the per-block edits
                // below never reach the shared template. Rows with no matching PCC3 function yield
                // no block, and a repeated block number makes Dictionary.Add throw
                // ArgumentException.
                for (var i = 0; i < blockListTable.Rows.Count; i++)
                {
                    foreach (var function in PCC3FunctionDefs)
                    {
                        if (System.Convert.ToUInt16(blockListTable.Rows[i][blockListTable.Columns[1]]) == function.FuncNum)
                        {
                            var thisBlock = function.Copy();

                            // Columns 2 to 6 supply the per-block values: constant count,
                            // temporary RAM, block RAM and the two comments.
                            thisBlock.BlockNum           = System.Convert.ToUInt32(blockListTable.Rows[i][blockListTable.Columns[0]]);
                            thisBlock.numOfConstants     = System.Convert.ToUInt16(blockListTable.Rows[i][blockListTable.Columns[2]]);
                            thisBlock.TempRam            = System.Convert.ToUInt16(blockListTable.Rows[i][blockListTable.Columns[3]]);
                            thisBlock.blVolRam           = System.Convert.ToUInt16(blockListTable.Rows[i][blockListTable.Columns[4]]);
                            thisBlock.Comment            = blockListTable.Rows[i][blockListTable.Columns[5]].ToString();
                            thisBlock.VisioComment       = blockListTable.Rows[i][blockListTable.Columns[6]].ToString();
                            blockDict.Add(System.Convert.ToUInt32(blockListTable.Rows[i][blockListTable.Columns[0]]),thisBlock);
                        }
                    }
                }

                // Each Constants row names a block (column 0), a suffix (column 1) and a value
                // (column 2). The block must already exist from the block list, otherwise the
                // dictionary lookup throws KeyNotFoundException.
                for (var i = 0; i < constantsListTable.Rows.Count; i++)
                {
                    var blockNum        = constantsListTable.Rows[i][constantsListTable.Columns[0]];
                    var CurrentBlock    = blockDict[System.Convert.ToUInt16(blockNum)];
                    var ConstSuffix     = System.Convert.ToInt32(constantsListTable.Rows[i][constantsListTable.Columns[1]]);

                    // Suffixes below the function's input count address inputs; the rest address
                    // parameters, offset by the input count. For example, with numOfInputs 3,
                    // suffix 1 sets InputList[1].source and suffix 5 sets ParamList[2].Value. This
                    // relies on the lists being in the order their rows appeared in the definition
                    // tables.
                    if (ConstSuffix < CurrentBlock.numOfInputs)
                    {
                        // Input constants pass through UInt32, so a negative value throws
                        // OverflowException, whereas parameter values below keep their sign as
                        // Int32.
                        var value = System.Convert.ToUInt32(constantsListTable.Rows[i][constantsListTable.Columns[2]]);
                        CurrentBlock.InputList[ConstSuffix].source = value.ToString();
                    }

                    if (ConstSuffix >= CurrentBlock.numOfInputs)
                    {
                        var value = System.Convert.ToInt32(constantsListTable.Rows[i][constantsListTable.Columns[2]]);
                        // ConstSuffix - numOfInputs mixes int and uint, so C# computes it as long
                        // before Convert.ToInt32 brings it back to an index.
                        CurrentBlock.ParamList[System.Convert.ToInt32(ConstSuffix - CurrentBlock.numOfInputs)].Value = value;
                    }
                }

                // Emits blocks in ascending block number for numbers 0 to 159 only; with keys 12,
                // 3 and 200, ImportedConfig becomes block 3 then block 12, and block 200 is left
                // out.
                for (var i = 0; i < 160; i++)
                {
                    foreach (var j in blockDict.Keys)
                    {
                        if (j == i)
                        {
                            ImportedConfig.Add(blockDict[j]);
                        }
                    }
                }

                ImportedPCC3ConfigMessages      = ImportedMessages;
                ImportedPCC3ConfigQuickMessages = ImportedQuickMessages;

                myConnection.Close();
            }
        }

        /// <summary>
        /// Returns one template block per Funcs row with a non-empty name, in table order. The
        /// connection is opened and closed within the call, and each child table is scanned in full
        /// once for every function.
        /// </summary>
        public List<PCC3_Block> GetFunctionDefs(string sourcePath)
        {
            var functionList = new List<PCC3_Block>();

            var myConnection = new OleDbConnection();

            myConnection.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + sourcePath + @";Persist Security Info=False;";

            myConnection.Open();

            var blockDefSet     = new DataSet();
            var inputListSet    = new DataSet();
            var paramListSet    = new DataSet();
            var auxListSet      = new DataSet();

            var blockDefTable   = new DataTable();
            var inputListTable  = new DataTable();
            var paramListTable  = new DataTable();
            var auxListTable    = new DataTable();

            var blockDefQuery  = "SELECT * FROM [Funcs]";
            var inputListQuery = "SELECT * FROM [Inputs]";    
            var paramListQuery = "SELECT * FROM [Params]";    
            var auxListQuery   = "SELECT * FROM [AuxOutputs]";   

            var blockDefDA  = new OleDbDataAdapter(blockDefQuery, myConnection);
            var inputListDA = new OleDbDataAdapter(inputListQuery, myConnection);
            var paramListDA = new OleDbDataAdapter(paramListQuery, myConnection);
            var auxListDA   = new OleDbDataAdapter(auxListQuery, myConnection);

            blockDefDA.Fill(blockDefSet);
            blockDefTable  = blockDefSet.Tables[0];

            inputListDA.Fill(inputListSet);
            inputListTable = inputListSet.Tables[0];

            paramListDA.Fill(paramListSet);
            paramListTable = paramListSet.Tables[0];

            auxListDA.Fill(auxListSet);
            auxListTable = auxListSet.Tables[0];

            for (var i = 0; i < blockDefTable.Rows.Count; i++)
            {
                // Column 1 is the block name; a DBNull there turns into an empty string, so rows
                // without a name are skipped along with blank ones.
                object IDName = blockDefTable.Rows[i][blockDefTable.Columns[1]];

                if (IDName.ToString() != "")
                {
                    var thisBlock = new PCC3_Block(IDName.ToString());
                    // Convert throws on DBNull or on values outside the target type, so every
                    // numeric column of a named Funcs row must hold a fitting number.
                    thisBlock.FuncNum               = System.Convert.ToUInt16(blockDefTable.Rows[i][blockDefTable.Columns[0]]);
                    thisBlock.Icycle                = System.Convert.ToUInt16(blockDefTable.Rows[i][blockDefTable.Columns[2]]);
                    thisBlock.VolRam                = System.Convert.ToUInt16(blockDefTable.Rows[i][blockDefTable.Columns[3]]);
                    thisBlock.numOfInputs           = System.Convert.ToUInt16(blockDefTable.Rows[i][blockDefTable.Columns[4]]);
                    thisBlock.numOfParams           = System.Convert.ToUInt16(blockDefTable.Rows[i][blockDefTable.Columns[5]]);
                    thisBlock.hidden                = System.Convert.ToByte(blockDefTable.Rows[i][blockDefTable.Columns[6]]);
                    thisBlock.single                = System.Convert.ToByte(blockDefTable.Rows[i][blockDefTable.Columns[7]]);
                    thisBlock.AuxAnalogs            = System.Convert.ToByte(blockDefTable.Rows[i][blockDefTable.Columns[8]]);
                    thisBlock.AuxDiscretes          = System.Convert.ToByte(blockDefTable.Rows[i][blockDefTable.Columns[9]]);
                    thisBlock.FType                 = System.Convert.ToByte(blockDefTable.Rows[i][blockDefTable.Columns[10]]);

                    // Child rows join on column 0 equal to FuncNum and are appended in row order,
                    // which fixes the list positions that the configuration suffixes index into.
                    for (var j = 0; j < inputListTable.Rows.Count; j++)
                    {
                        if (System.Convert.ToUInt16(inputListTable.Rows[j][inputListTable.Columns[0]]) == thisBlock.FuncNum)
                        {
                            thisBlock.InputList.Add(generateInput(inputListTable, j));
                        }
                    }

                    for (var j = 0; j < paramListTable.Rows.Count; j++)
                    {
                        if (System.Convert.ToUInt16(paramListTable.Rows[j][paramListTable.Columns[0]]) == thisBlock.FuncNum)
                        {
                            thisBlock.ParamList.Add(generateParam(paramListTable, j));
                        }
                    }

                    for (var j = 0; j < auxListTable.Rows.Count; j++)
                    {
                        if (System.Convert.ToUInt16(auxListTable.Rows[j][auxListTable.Columns[0]]) == thisBlock.FuncNum)
                        {
                            thisBlock.AuxOutList.Add(generateAuxOut(auxListTable, j));
                        }
                    }
                    functionList.Add(thisBlock);
                }
            }
            myConnection.Close();

            return functionList;
        }

        /// <summary>
        /// Maps Inputs columns 0 to 5 by position; source and ModbusOffset keep their defaults
        /// until later code sets them.
        /// </summary>
        public PCC3_Input generateInput(DataTable iLt, int rowNum)
        {
            return new PCC3_Input()
            {
                funcNum      = System.Convert.ToUInt16(iLt.Rows[rowNum][iLt.Columns[0]]),
                inputNum     = System.Convert.ToUInt16(iLt.Rows[rowNum][iLt.Columns[1]]),
                Description  = iLt.Rows[rowNum][iLt.Columns[2]].ToString(),
                shortName    = iLt.Rows[rowNum][iLt.Columns[3]].ToString(),
                Security     = System.Convert.ToByte(iLt.Rows[rowNum][iLt.Columns[4]]),
                Type         = System.Convert.ToByte(iLt.Rows[rowNum][iLt.Columns[5]])
            };
        }

        /// <summary>
        /// Maps Params columns 0 to 9 by position; Value stays 0, separate from Default, until a
        /// configuration constant overwrites it.
        /// </summary>
        public PCC3_Param generateParam(DataTable pLt, int rowNum)
        {
            var thisParam = new PCC3_Param();
            thisParam.funcNum         = System.Convert.ToUInt16(pLt.Rows[rowNum][pLt.Columns[0]]);
            thisParam.paramNum     = System.Convert.ToUInt16(pLt.Rows[rowNum][pLt.Columns[1]]);
            thisParam.Description  = pLt.Rows[rowNum][pLt.Columns[2]].ToString();
            thisParam.Offset       = System.Convert.ToUInt16(pLt.Rows[rowNum][pLt.Columns[3]]);
            thisParam.Min          = System.Convert.ToInt32(pLt.Rows[rowNum][pLt.Columns[4]]);
            thisParam.Max          = System.Convert.ToInt32(pLt.Rows[rowNum][pLt.Columns[5]]);
            thisParam.Default      = System.Convert.ToInt32(pLt.Rows[rowNum][pLt.Columns[6]]);
            thisParam.Decimal      = System.Convert.ToUInt16(pLt.Rows[rowNum][pLt.Columns[7]]);
            thisParam.Security     = System.Convert.ToByte(pLt.Rows[rowNum][pLt.Columns[8]]);
            thisParam.Type         = System.Convert.ToByte(pLt.Rows[rowNum][pLt.Columns[9]]);
            // Column 10 is optional: a table with only ten columns makes Columns[10] throw, and
            // the catch names the parameter NO NAME. A DBNull in an existing column 10 gives an
            // empty name instead.
            try
            {
                thisParam.Name = pLt.Rows[rowNum][pLt.Columns[10]].ToString();
            }
            catch
            {
                thisParam.Name = @"NO NAME";
            }
            return thisParam;
        }

        /// <summary>
        /// Maps AuxOutputs columns 0 to 3 by position, keeping column 1 as text.
        /// </summary>
        public PCC3_Aux_Out generateAuxOut(DataTable aLt, int rowNum)
        {
            return new PCC3_Aux_Out()
            {
                funcNum             = System.Convert.ToUInt16(aLt.Rows[rowNum][aLt.Columns[0]]),
                AnalogOrDiscrete    = aLt.Rows[rowNum][aLt.Columns[1]].ToString(),
                OutIndex            = System.Convert.ToByte(aLt.Rows[rowNum][aLt.Columns[2]]),
                Description         = aLt.Rows[rowNum][aLt.Columns[3]].ToString()
            };
        }
    }
}
