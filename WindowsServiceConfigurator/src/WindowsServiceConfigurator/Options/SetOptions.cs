/*
 * Defines the "set" verb, whose string options are copied one-to-one into a ConfigurationContract
 * by RunSetOptions and sent in a single send_config request. Options left off the command line
 * stay null. When the resulting contract reports IsEmpty, Program returns -1 without printing
 * anything or opening the pipe. The service's per-option results come back as a
 * ConfigurationResponseContract and are printed as Success and Failure bullets.
 */
using CommandLine;
using CommandLine.Text;
using System.Collections.Generic;
using WindowsShared.CommandLine;

namespace WindowsServiceConfigurator.Options
{
    [Verb("set", HelpText = "Set configuration options for service.")]
    public class SetOptions : SharedOptions
    {
        /// <summary>
        /// Short name 'o', not 'c', since the flag has its own letter distinct from the other
        /// verbs' 'c'.
        /// </summary>
        [Option('o', "controllerurl", Required = false, HelpText = "Set the profile link to use during sign in.")]
        public string ControllerUrl { get; set; }

        [Option('u', "username", Required = false, HelpText = "Set username to use when signing in to identity provider using credentials.")]
        public string Username { get; set; }

        /// <summary>
        /// The value is placed as given into the contract sent over the pipe.
        /// </summary>
        [Option('p', "password", Required = false, HelpText = "Set password to use when signing in to identity provider using credentials.")]
        public string Password { get; set; }

        [Option('a', "authenticationcertificatepath", Required = false, HelpText = "Set the absolute path to the certificate p12/pfx file to be used in certificate authentication.")]
        public string AuthenticationCertificatePath { get; set; }

        [Option('b', "authenticationcertificatepassword", Required = false, HelpText = "Set the password for the certificate p12/pfx file to be used in certificate authentication.")]
        public string AuthenticationCertificatePassword { get; set; }

        [Option('m', "localcomputercertificatename", Required = false, HelpText = "Set the simple subject name of the certificate in the Local Computer certificate store to be used in certificate authentication. Enter any value to get the list of available certificates. Overrides the p12/pfx file.")]
        public string LocalComputerCertificateName { get; set; }


        /// <summary>
        /// The examples build option objects that CommandLineParser turns back into sample command
        /// lines for the help text, so each one shows a real flag combination.
        /// </summary>
        [Usage]
        public static IEnumerable<Example> Examples => WindowsOptions.CreateExamples<SetOptions>(new List<Example>
        {
            new Example("Set profile link", new SetOptions {ControllerUrl = "https://controllerurl.com"}),
            new Example("Set credentials used for service to connect to EvsaTix SDP", new SetOptions {Username = "bob", Password = "pass"}),
            new Example("Set authentication certificate and password to connect to EvsaTix SDP", new SetOptions {AuthenticationCertificatePath = @"C:\certs\cert.p12", AuthenticationCertificatePassword = "pass"}),
        });
    }
}
