namespace NativeInterop
{
    [BindNativeMethodsAttribute]
    internal class SqliteNative
    {
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_open_v2", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static OpenDelegate openFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_exec", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ExecDelegate execFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_prepare", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static PrepareDelegate prepareFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_bind_int", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindIntDelegate bindIntFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_bind_int64", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindInt64Delegate bindInt64Function;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_bind_double", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindDoubleDelegate bindDoubleFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_bind_blob", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindBlobDelegate bindBlobFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_bind_text", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindTextDelegate bindTextFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_bind_null", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindNullDelegate bindNullFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_binds_blob", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindNamedBlobDelegate bindNamedBlobFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_binds_int", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindNamedIntDelegate bindNamedIntFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_binds_int64", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindNamedInt64Delegate bindNamedInt64Function;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_binds_double", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindNamedDoubleDelegate bindNamedDoubleFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_binds_text", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindNamedTextDelegate bindNamedTextFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_binds_null", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static BindNamedNullDelegate bindNamedNullFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_step", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static StepDelegate stepFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_reset", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ResetDelegate resetFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_errmsg", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ErrorMessageDelegate errorMessageFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_finalize", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static FinalizeDelegate finalizeFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_column_count", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ColumnCountDelegate columnCountFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_column_bytes", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ColumnBytesDelegate columnBytesFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_column_blob", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ColumnBlobDelegate columnBlobFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_column_traffic", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ColumnTrafficDelegate columnTrafficFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_column_name", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ColumnNameDelegate columnNameFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_column_type", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ColumnTypeDelegate columnTypeFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_column_int", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ColumnIntDelegate columnIntFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_column_int64", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ColumnInt64Delegate columnInt64Function;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_column_double", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ColumnDoubleDelegate columnDoubleFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_column_text", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static ColumnTextDelegate columnTextFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_close", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static CloseDelegate closeFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_last_insert_rowid", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static LastInsertRowIdDelegate lastInsertRowIdFunction;
        [NativeLibraryAttribute("syralor", EntryPoint = "_interop_gbdb_total_changes", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static TotalChangesDelegate totalChangesFunction;

        static SqliteNative()
        {
            NativeMethods2.EnsureLoaded();
        }

        public SqliteNative()
        {
        }

        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe ErrorCode OpenDatabase(string fileName, ref global::System.IntPtr handle, global::Zennetia.SyraLor.Database.DBOpenFlags flags, global::System.IntPtr zero)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    fixed (byte* fileNameArray = System.Text.Encoding.UTF8.GetBytes((fileName + '\0')))
                    {
                        global::Zennetia.SyraLor.Internal.GBError error;
                        global::System.IntPtr errorMessage;
                        result = openFunction(fileNameArray, ref handle, flags, zero, out error, out errorMessage);
                        ErrorHandler.ThrowForError(error, errorMessage);
                    }
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe ErrorCode Execute(global::System.IntPtr handle, string sql, global::Zennetia.SyraLor.Database.SL_ReturnResults callback, global::System.IntPtr unused, ref global::System.IntPtr errorText)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    fixed (byte* sqlArray = System.Text.Encoding.UTF8.GetBytes((sql + '\0')))
                    {
                        global::Zennetia.SyraLor.Internal.GBError error;
                        global::System.IntPtr errorMessage;
                        result = execFunction(handle, sqlArray, callback, unused, ref errorText, out error, out errorMessage);
                        ErrorHandler.ThrowForError(error, errorMessage);
                    }
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe ErrorCode Prepare(global::System.IntPtr db, string sql, int byteCount, ref global::System.IntPtr stmt, global::System.IntPtr tail)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    fixed (byte* sqlArray = System.Text.Encoding.UTF8.GetBytes((sql + '\0')))
                    {
                        global::Zennetia.SyraLor.Internal.GBError error;
                        global::System.IntPtr errorMessage;
                        result = prepareFunction(db, sqlArray, byteCount, ref stmt, tail, out error, out errorMessage);
                        ErrorHandler.ThrowForError(error, errorMessage);
                    }
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static ErrorCode BindInt(global::System.IntPtr stmt, int column, int value)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = bindIntFunction(stmt, column, value, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static ErrorCode BindInt64(global::System.IntPtr stmt, int column, long value)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = bindInt64Function(stmt, column, value, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static ErrorCode BindDouble(global::System.IntPtr stmt, int column, double value)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = bindDoubleFunction(stmt, column, value, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static ErrorCode BindBlob(global::System.IntPtr stmt, int column, byte[] data, int length, global::System.IntPtr destructor)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = bindBlobFunction(stmt, column, data, length, destructor, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static ErrorCode BindText(global::System.IntPtr stmt, int column, global::System.IntPtr utf8Value, int length)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = bindTextFunction(stmt, column, utf8Value, length, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static ErrorCode BindNull(global::System.IntPtr stmt, int column)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = bindNullFunction(stmt, column, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe ErrorCode BindNamedBlob(global::System.IntPtr stmt, string columnName, byte[] data, int length, global::System.IntPtr destructor)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    fixed (byte* columnNameArray = System.Text.Encoding.UTF8.GetBytes((columnName + '\0')))
                    {
                        global::Zennetia.SyraLor.Internal.GBError error;
                        global::System.IntPtr errorMessage;
                        result = bindNamedBlobFunction(stmt, columnNameArray, data, length, destructor, out error, out errorMessage);
                        ErrorHandler.ThrowForError(error, errorMessage);
                    }
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe ErrorCode BindNamedInt(global::System.IntPtr stmt, string columnName, int value)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    fixed (byte* columnNameArray = System.Text.Encoding.UTF8.GetBytes((columnName + '\0')))
                    {
                        global::Zennetia.SyraLor.Internal.GBError error;
                        global::System.IntPtr errorMessage;
                        result = bindNamedIntFunction(stmt, columnNameArray, value, out error, out errorMessage);
                        ErrorHandler.ThrowForError(error, errorMessage);
                    }
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe ErrorCode BindNamedInt64(global::System.IntPtr stmt, string columnName, long value)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    fixed (byte* columnNameArray = System.Text.Encoding.UTF8.GetBytes((columnName + '\0')))
                    {
                        global::Zennetia.SyraLor.Internal.GBError error;
                        global::System.IntPtr errorMessage;
                        result = bindNamedInt64Function(stmt, columnNameArray, value, out error, out errorMessage);
                        ErrorHandler.ThrowForError(error, errorMessage);
                    }
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe ErrorCode BindNamedDouble(global::System.IntPtr stmt, string columnName, double value)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    fixed (byte* columnNameArray = System.Text.Encoding.UTF8.GetBytes((columnName + '\0')))
                    {
                        global::Zennetia.SyraLor.Internal.GBError error;
                        global::System.IntPtr errorMessage;
                        result = bindNamedDoubleFunction(stmt, columnNameArray, value, out error, out errorMessage);
                        ErrorHandler.ThrowForError(error, errorMessage);
                    }
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe ErrorCode BindNamedText(global::System.IntPtr stmt, string columnName, global::System.IntPtr utf8Value, int length)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    fixed (byte* columnNameArray = System.Text.Encoding.UTF8.GetBytes((columnName + '\0')))
                    {
                        global::Zennetia.SyraLor.Internal.GBError error;
                        global::System.IntPtr errorMessage;
                        result = bindNamedTextFunction(stmt, columnNameArray, utf8Value, length, out error, out errorMessage);
                        ErrorHandler.ThrowForError(error, errorMessage);
                    }
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe ErrorCode BindNamedNull(global::System.IntPtr stmt, string columnName)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    fixed (byte* columnNameArray = System.Text.Encoding.UTF8.GetBytes((columnName + '\0')))
                    {
                        global::Zennetia.SyraLor.Internal.GBError error;
                        global::System.IntPtr errorMessage;
                        result = bindNamedNullFunction(stmt, columnNameArray, out error, out errorMessage);
                        ErrorHandler.ThrowForError(error, errorMessage);
                    }
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static ErrorCode Step(global::System.IntPtr stmt)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = stepFunction(stmt, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static ErrorCode Reset(global::System.IntPtr stmt)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = resetFunction(stmt, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static global::System.IntPtr ErrorMessage(global::System.IntPtr db)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    global::System.IntPtr result = default(global::System.IntPtr);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = errorMessageFunction(db, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static ErrorCode Finalize(global::System.IntPtr stmt)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    ErrorCode result = ErrorCode.Ok;
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = finalizeFunction(stmt, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static int ColumnCount(global::System.IntPtr stmt)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    int result = default(int);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = columnCountFunction(stmt, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static int ColumnBytes(global::System.IntPtr stmt, int column)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    int result = default(int);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = columnBytesFunction(stmt, column, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static global::System.IntPtr ColumnBlob(global::System.IntPtr stmt, int column)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    global::System.IntPtr result = default(global::System.IntPtr);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = columnBlobFunction(stmt, column, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static int ColumnTraffic(global::System.IntPtr stmt, int column, byte time, byte timeTwo)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    int result = default(int);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = columnTrafficFunction(stmt, column, time, timeTwo, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static global::System.IntPtr ColumnName(global::System.IntPtr stmt, int column)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    global::System.IntPtr result = default(global::System.IntPtr);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = columnNameFunction(stmt, column, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static global::Zennetia.SyraLor.Database.SL_DataType ColumnType(global::System.IntPtr stmt, int column)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    global::Zennetia.SyraLor.Database.SL_DataType result = default(global::Zennetia.SyraLor.Database.SL_DataType);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = columnTypeFunction(stmt, column, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static int ColumnInt(global::System.IntPtr stmt, int column)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    int result = default(int);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = columnIntFunction(stmt, column, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void ColumnInt64(global::System.IntPtr stmt, int column, ref long value)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    columnInt64Function(stmt, column, ref value, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void ColumnDouble(global::System.IntPtr stmt, int column, ref double value)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    columnDoubleFunction(stmt, column, ref value, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static global::System.IntPtr ColumnText(global::System.IntPtr stmt, int column)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    global::System.IntPtr result = default(global::System.IntPtr);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = columnTextFunction(stmt, column, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static int Close(global::System.IntPtr db)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    int result = default(int);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = closeFunction(db, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void LastInsertRowId(global::System.IntPtr db, ref long rowId)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    lastInsertRowIdFunction(db, ref rowId, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static int TotalChanges(global::System.IntPtr db)
        {
            if ((global::Zennetia.SyraLor.Settings.LoadError == null))
            {
                try
                {
                    int result = default(int);
                    global::Zennetia.SyraLor.Internal.GBError error;
                    global::System.IntPtr errorMessage;
                    result = totalChangesFunction(db, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (global::System.AccessViolationException ex)
                {
                    throw new global::System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw global::Zennetia.SyraLor.Settings.LoadError;
            }
        }
        private unsafe delegate ErrorCode PrepareDelegate([TypeNameAttribute("sqlite3*")] global::System.IntPtr db, byte* _sql, int nByte, [TypeNameAttribute("sqlite3_stmt*")] ref global::System.IntPtr stmt, [TypeNameAttribute("const char**")] global::System.IntPtr NotNeeded, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private unsafe delegate ErrorCode BindNamedIntDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, byte* _colname, int val, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate ErrorCode BindDoubleDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, double val, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate int TotalChangesDelegate([TypeNameAttribute("sqlite3*")] global::System.IntPtr db, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate int ColumnTrafficDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, byte time, byte timeTwo, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private unsafe delegate ErrorCode ExecDelegate([TypeNameAttribute("sqlite3*")] global::System.IntPtr handle, byte* _sql, global::Zennetia.SyraLor.Database.SL_ReturnResults res, global::System.IntPtr unused, [TypeNameAttribute("char*")] ref global::System.IntPtr err, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate void LastInsertRowIdDelegate([TypeNameAttribute("sqlite3*")] global::System.IntPtr db, [TypeNameAttribute("sqlite_int64")] ref long rowid, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate global::Zennetia.SyraLor.Database.SL_DataType ColumnTypeDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int iCol, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate ErrorCode ResetDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate void ColumnInt64Delegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, [TypeNameAttribute("sqlite_int64")] ref long val, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate ErrorCode BindIntDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, int val, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate global::System.IntPtr ColumnNameDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate void ColumnDoubleDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, ref double value, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private unsafe delegate ErrorCode OpenDelegate(byte* _filename, [TypeNameAttribute("sqlite3*")] ref global::System.IntPtr handle, [TypeNameAttribute("int")] global::Zennetia.SyraLor.Database.DBOpenFlags flags, [TypeNameAttribute("const char*")] global::System.IntPtr Zero, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate int CloseDelegate([TypeNameAttribute("sqlite3*")] global::System.IntPtr db, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private unsafe delegate ErrorCode BindNamedBlobDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, byte* _colname, byte[] data, int len, global::System.IntPtr minus_1, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate int ColumnCountDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate global::System.IntPtr ColumnTextDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate ErrorCode BindNullDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate ErrorCode BindBlobDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, byte[] data, int len, global::System.IntPtr minus_1, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private unsafe delegate ErrorCode BindNamedNullDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, byte* _colname, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate ErrorCode StepDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private unsafe delegate ErrorCode BindNamedInt64Delegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, byte* _colname, long val, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private unsafe delegate ErrorCode BindNamedTextDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, byte* _colname, [TypeNameAttribute("const char*")] global::System.IntPtr utf8val, int n, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate ErrorCode BindInt64Delegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, long val, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate int ColumnBytesDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate ErrorCode BindTextDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, [TypeNameAttribute("const char*")] global::System.IntPtr utf8val, int n, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate global::System.IntPtr ColumnBlobDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate global::System.IntPtr ErrorMessageDelegate([TypeNameAttribute("sqlite3*")] global::System.IntPtr db, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private unsafe delegate ErrorCode BindNamedDoubleDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, byte* _colname, double val, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate ErrorCode FinalizeDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
        private delegate int ColumnIntDelegate([TypeNameAttribute("sqlite3_stmt*")] global::System.IntPtr stmt, int col, out global::Zennetia.SyraLor.Internal.GBError delegateError, out global::System.IntPtr delegateErrorMessage);
    }
}
