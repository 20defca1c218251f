/*
 * Reports an exception in one of two ways. LogException writes a single error entry to the given
 * log4net logger. LogExceptionSentry sends the exception to the RavenClient registered in the
 * default SimpleIoc container, and uses the logger only when that fails.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using log4net;
using SharpRaven;
using SharpRaven.Data;

namespace Evvavan.Model.Extensions
{
    public static class LoggerExtensions
    {
        public static void LogException(this ILog logger, Exception exception, string additional = "")
        {
            try
            {
                // With no inner exception, that part concatenates as empty. A null exception makes
                // this line throw, and the catch then writes a shorter entry.
                logger.Error("Exception occured at " + exception.StackTrace + "\nMessage " + exception.Message + ".\nInner Exception: " + exception.InnerException?.Message + ".\nAdditional information supplied: " + additional);
            }
            catch (Exception e)
            {
                logger.Error("Could not log exception: " + e.Message + ". Additional: " + additional);
            }
        }

        public static bool LogExceptionSentry(this ILog logger, Exception exception, string additional = "")
        {
            try
            {
                // Any failure here, such as no registered RavenClient or Capture throwing, is
                // caught. The additional text is written only on that path.
                SimpleIoc.Default.GetInstance<RavenClient>().Capture(new SentryEvent(exception));
                return true;
            }
            catch (Exception e)
            {
                logger.Error("Could not log exception: " + e.Message + ". Additional: " + additional);
                return false;
            }
        }
    }
}
