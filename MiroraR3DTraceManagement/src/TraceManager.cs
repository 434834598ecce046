/*
 * Process-wide singleton that owns the main error Logger, the main Auditer and a name-keyed
 * registry of further tracers. Initialize reads the two session names from settings. It must
 * succeed before CreateTracer, OpenTracer, DeleteTracer or Dispose do anything; until then they
 * return PLUGIN_UNINITIALIZED. Dispose closes the audit, then the log, then each registered
 * tracer, and empties the registry so Initialize can run again. Exceptions are caught and returned
 * as EXCEPTION with the full exception text.
 */
namespace Mirora.R3D.TraceManagement
{
    using System;
    using System.Collections.Generic;
    using Mirora.R3D.Common;
    using Mirora.R3D.Common.Tracers;

    public class TraceManager : ILogManager
    {
        /// <summary>
        /// Tracers created by CreateTracer, keyed by name. Each access goes through the Sync
        /// methods, and Dispose empties the registry.
        /// </summary>
        private CustomTracersDictionary _customTracers;
        private bool _isInitialized = false;
        private Logger _mainLog = null;
        private Auditer _mainAudit = null;
        private static object syncRoot = new object();
        /// <summary>
        /// volatile, so the unlocked first check in Instance reads the latest published instance.
        /// </summary>
        private static volatile TraceManager instance;
        /// <summary>
        /// Null until Initialize has reached the auditer. After Dispose it still returns the old
        /// object, whose calls then report SESSION_CLOSED.
        /// </summary>
        public IAudit MainAudit
        {
            get
            {
                return _mainAudit;
            }
        }

        public ILog MainLog
        {
            get
            {
                return _mainLog;
            }
        }

        public static TraceManager Instance
        {
            get
            {
                // The check is made twice. The first check skips the lock once the instance
                // exists; the second, inside the lock, stops two threads that both saw null from
                // each constructing an instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new TraceManager();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain a TraceManager.
        /// </summary>
        private TraceManager()
        {
            _customTracers = new CustomTracersDictionary();
        }

        public MethodResult Initialize(Dictionary<string, string> settings)
        {
            try
            {

                if (!_isInitialized)
                {

                    string mAuditName = string.Empty;
                    string mErrName = string.Empty;

                    // A missing key returns INVALID_PARAMETER before any tracer is created. A null
                    // settings throws, and the catch turns it into EXCEPTION.
                    if (!settings.TryGetValue("mainAuditName", out mAuditName))
                        return new MethodResult((int)ErrorCode.INVALID_PARAMETER, "mainAuditName parameter not found");

                    if (!settings.TryGetValue("mainErrorName", out mErrName))
                        return new MethodResult((int)ErrorCode.INVALID_PARAMETER, "mainErrorName parameter not found");

                    // Instanciato il log di errore; one left by an earlier attempt is closed first.
                    _mainLog?.Dispose();
                    _mainLog = new Logger();
                    MethodResult tracerResult;
                    // When the inner Initialize does not succeed, its message is kept but its code
                    // becomes MAIN_ERROR_INIT_FAILED. For example, a mainErrorName that is not a
                    // valid XML element name fails in CreateSession and is reported this way.
                    if (!(tracerResult = _mainLog.Initialize(new Dictionary<string, string>() 
                {
                    {"name", mErrName}
                })).IsSuccess)
                        return new MethodResult((int)ErrorCode.MAIN_ERROR_INIT_FAILED, tracerResult.ReturnMessage);

                    // Instanciato il log di auditing
                    _mainAudit = new Auditer();
                    if (!(tracerResult = _mainAudit.Initialize(new Dictionary<string, string>() 
                {
                    {"name", mAuditName}
                })).IsSuccess)
                        return new MethodResult((int)ErrorCode.MAIN_AUDIT_INIT_FAILED, tracerResult.ReturnMessage);

                    // Set only after both tracers succeed, so a failed start leaves the other
                    // methods returning PLUGIN_UNINITIALIZED.
                    _isInitialized = true;

                    return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }

                // A second call while initialized changes nothing.
                return new MethodResult((int)ErrorCode.PLUGIN_ALREADY_INITIALIZED, ErrorCode.PLUGIN_ALREADY_INITIALIZED.ToDescriptionString());
            }
            catch (Exception ex)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
            }
        }

        public MethodResult Dispose()
        {
            try
            {

                if (_isInitialized)
                {
                    // Dispose MainAudit
                    MethodResult tracerResult;
                    // The first failing Dispose returns at once. _isInitialized stays true, and
                    // the tracers after it are left open.
                    if (!(tracerResult = _mainAudit.Dispose()).IsSuccess)
                        return new MethodResult((int)ErrorCode.MAIN_AUDIT_DISPOSE_FAILED, tracerResult.ReturnMessage);

                    // Dispose MainLog
                    if (!(tracerResult = _mainLog.Dispose()).IsSuccess)
                        return new MethodResult((int)ErrorCode.MAIN_ERROR_DISPOSE_FAILED, tracerResult.ReturnMessage);

                    // Entries are cast to TracerHandler; an ITracerHandler of any other type
                    // throws InvalidCastException, which the catch turns into EXCEPTION.
                    foreach (TracerHandler item in _customTracers.SyncValues())
                    {
                        // A registered tracer whose own Initialize was never called has no
                        // XmlTracer, so its Dispose returns PLUGIN_UNINITIALIZED. A tracer already
                        // disposed returns SESSION_CLOSED. Either result stops the loop here,
                        // unless IsSuccess accepts that code.
                        if (!(tracerResult = item.Dispose()).IsSuccess)
                            return new MethodResult((int)ErrorCode.CUSTOM_TRACER_DISPOSE_FAILED, tracerResult.ReturnMessage);
                    }

                    // Entries are removed only after every Dispose in the loop has succeeded.
                    // After that, their names can be reused by CreateTracer.
                    _customTracers.SyncClear();
                    _isInitialized = false;

                    return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }

                return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
            }
            catch (Exception ex)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
            }
        }

        /// <summary>
        /// The new tracer comes back uninitialized: the caller must call Initialize on it. A
        /// duplicate name makes SyncAdd throw, reported as EXCEPTION, and the out value still
        /// holds the unregistered instance.
        /// </summary>
        public MethodResult CreateTracer<T>(string name, out T tracer) where T : class, ITracerHandler, new()
        {
            // On every failure path the out value stays null, except the duplicate-name case.
            tracer = default(T);
            try
            {

                if (_isInitialized)
                {
                    // T is built with its parameterless constructor and registered under name
                    // before any session exists.
                    tracer = new T();
                    _customTracers.SyncAdd(name, tracer);

                    return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }

                return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
            }
            catch (Exception ex)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
            }
        }

        public MethodResult OpenTracer<T>(string name, out T tracer) where T : class, ITracerHandler
        {
            tracer = default(T);
            try
            {

                if (_isInitialized)
                {
                    // `as T` yields null both for an unknown name and for an entry of another
                    // type, yet the result is still SUCCESS. For example, a Logger registered as
                    // "x" and opened as Auditer comes back null, so callers must test the out
                    // value.
                    tracer = _customTracers.SyncGet(name) as T;

                    return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }

                return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
            }
            catch (Exception ex)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
            }
        }

        public MethodResult DeleteTracer(string name)
        {
            try
            {

                if (_isInitialized)
                {
                    // The bool from SyncDelete is ignored, so an unknown name also returns
                    // SUCCESS. The removed tracer is not disposed by this call.
                    _customTracers.SyncDelete(name);

                    return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }

                return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
            }
            catch (Exception ex)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
            }
        }
    }
}
