/*
 * Console entry point that initializes logging, prints a version banner, and turns the
 * command-line arguments into settings stored in the static fields of ConsoleInputData. Every
 * argument except the last is treated as an option, and the last is always taken as the
 * configuration file path. That path is handed to a ConsoleDialog, whose StartProcess runs only
 * when ParseInput returns true. Any exception from option parsing, dialog parsing or processing is
 * caught and printed as a single error line.
 */
using System;
using System.Collections.Generic;
using JaldaFen.ProceedureDialog;
using Microsoft.Win32;
using System.Reflection;

namespace TelviVio
{
    class Program
    {
        /// <summary>
        /// Prints the usage text; it is called when no arguments are given or when the help switch
        /// is the only argument.
        /// </summary>
        private static void PrintHelp()
        {
            Console.WriteLine("\nUsage: HPIUConsole [options] <config file>");
            Console.WriteLine("\nOptions:");
            Console.WriteLine("\t/? or /help                    Display this usage message");
            Console.WriteLine("\t/suser:<name>                  Login user name for source SharePoint site");
            Console.WriteLine("\t/spassword:<password>          Login password for source SharePoint site");
            Console.WriteLine("\t/tuser:<name>                  Login user name for target SharePoint site");
            Console.WriteLine("\t/tpassword:<password>          Login password for target SharePoint site");
            Console.WriteLine("\t/noworkflows                   Disable starting workflows while importing data (enabled by default)");
            Console.WriteLine("\t/nopermissions                 Disable preserving permissions (enabled by default)");
            Console.WriteLine("\t/abortonerror                  Abort processing on error (skip errors by default)");
            Console.WriteLine("\n\t<input file>                   XML file with saved configuration.");
        }
        static void Main(string[] args)
       {
           // This runs before anything else, so it happens even when the program only prints help
           // or rejects the command line.
           LogSystem.Initialize();
           Console.WriteLine(ProgrammInfo.ConsoleApplicationName + " version " + Assembly.GetExecutingAssembly().GetName().Version + "\r\n                                Copyright (C) PelriRia Ltd. All rights reserved.");

           List<string> params_list = new List<string>(args);
           // With no arguments there is no config file to process, so usage is shown instead of an
           // error.
           if (params_list.Count == 0)
           {
               PrintHelp();
               return;
           }

           if (params_list.Count > 0)
           {
               // Help is recognised only as the first argument, and if anything follows it the
               // command line is rejected and nothing runs.
               if (params_list[0] == "/help" || params_list[0] == "/?")
               {
                   if (params_list.Count != 1)
                   {
                       Console.WriteLine("Incorrect command line");
                   }
                   else
                   {
                       PrintHelp();
                   }
                   return;
               }
               // Option parsing, config parsing and processing share this one handler, so a
               // failure anywhere ends the run with a printed message rather than an unhandled
               // exception.
               try
               {
                   // With a single argument there are no options, and that argument is used
                   // directly as the config file.
                   if (params_list.Count > 1)
                   {
                       // One flag per option rejects repeats, so a second /suser: prints the error
                       // and exits before anything is processed.
                       bool LoginFlag = false;
                       bool PasswordFlag = false;
                       bool TenantLoginFlag = false;
                       bool TenantPasswordFlag = false;
                       bool SkipWotkflowsFlag = false;
                       bool IgnoreErrorsFlag = false;
                       bool PermissionsFlag = false;
                       

                       // The loop stops one short of the end because the last argument is reserved
                       // for the config file, even if it looks like an option.
                       for (int i = 0; i < params_list.Count - 1; i++)
                       {
                           // The length test is strictly greater than the prefix length, so a
                           // value must follow the prefix. For example, "/suser:bob" has length 10
                           // and yields "bob", while a bare "/suser:" falls through to the
                           // unknown-option branch.
                           if (params_list[i].Length > 7 && params_list[i].Substring(0, 7) == "/suser:")
                           {
                               if (LoginFlag)
                               {
                                   Console.WriteLine("Incorrect command line");
                                   return;
                               }
                               LoginFlag = true;
                               ConsoleInputData.SourceLogin = params_list[i].Substring(7);
                           }
                           else if (params_list[i].Length > 11 && params_list[i].Substring(0, 11) == "/spassword:")
                           {
                               if (PasswordFlag)
                               {
                                   Console.WriteLine("Incorrect command line");
                                   return;
                               }
                               PasswordFlag = true;
                               // Eleven is the length of the "/spassword:" prefix, so everything
                               // after it, including any further colons, becomes the password.
                               ConsoleInputData.SourcePass = params_list[i].Substring(11);
                           }
                           else if (params_list[i].Length > 7 && params_list[i].Substring(0, 7) == "/tuser:")
                           {
                               if (TenantLoginFlag)
                               {
                                   Console.WriteLine("Incorrect command line");
                                   return;
                               }
                               TenantLoginFlag = true;
                               ConsoleInputData.TargetLogin = params_list[i].Substring(7);
                           }
                           else if (params_list[i].Length > 11 && params_list[i].Substring(0, 11) == "/tpassword:")
                           {
                               if (TenantPasswordFlag)
                               {
                                   Console.WriteLine("Incorrect command line");
                                   return;
                               }
                               TenantPasswordFlag = true;
                               ConsoleInputData.TargetPass = params_list[i].Substring(11);
                           }
                           else if (params_list[i] == "/noworkflows")
                           {
                               // Switch options take no value and must match exactly, including
                               // case.
                               if (SkipWotkflowsFlag)
                               {
                                   Console.WriteLine("Incorrect command line");
                                   return;
                               }
                               SkipWotkflowsFlag = true;
                               ConsoleInputData.IsWorkflowsShouldBeSkipped = true;
                           }
                           else if (params_list[i] == "/nopermissions")
                           {
                               if (PermissionsFlag)
                               {
                                   Console.WriteLine("Incorrect command line");
                                   return;
                               }
                               PermissionsFlag = true;
                               // This switch clears the enabled flag, so the setting is the
                               // inverse of the option's name; /abortonerror below likewise turns
                               // error skipping off.
                               ConsoleInputData.isPermissionsEnabled = false;
                           }
                           else if (params_list[i] == "/abortonerror")
                           {
                               if (IgnoreErrorsFlag)
                               {
                                   Console.WriteLine("Incorrect command line");
                                   return;
                               }
                               IgnoreErrorsFlag = true;
                               ConsoleInputData.isErrorsSkipMode = false;
                           }
                           else
                           {
                               // Any argument before the last that matches no option, including an
                               // option with an empty value, rejects the whole command line.
                               // Settings already assigned stay in the static fields, but
                               // processing never starts.
                               Console.WriteLine("Incorrect command line");
                               return;
                           }
                       }
                   }
                   // The dialog is created only after every option has been stored, so the
                   // settings are in place before it parses or starts.
                   ConsoleDialog dialog = new ConsoleDialog();
                   // The last argument is the config file. If ParseInput returns false, nothing is
                   // processed and the program simply ends.
                   if (dialog.ParseInput(params_list[params_list.Count - 1]))
                   {
                       dialog.StartProcess();
                   }
               }
               catch (Exception ex)
               {
                   // Only the exception message is shown, not the stack trace, and Main then
                   // returns normally.
                   Console.WriteLine("Error: " + ex.Message);
               }
           }
           else
           {
               Console.WriteLine("Incorrect command line");
           }
       }
    }
}
