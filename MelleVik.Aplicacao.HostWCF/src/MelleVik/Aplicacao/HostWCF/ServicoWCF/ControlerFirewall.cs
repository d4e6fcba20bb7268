/*
 * Reads and changes the local firewall configuration through COM objects, keeping no state between
 * calls. The manager object is created from a CLSID and the rule objects from ProgIDs, both
 * through FirewallCom. The add methods fill a rule object and add it to the matching collection of
 * the manager's current profile. FirewallAtivo and the two add methods turn a failure during the
 * firewall call into false. ChecarExistenciaRegra goes through a separate policy object and wraps
 * any failure in an ApplicationException.
 */
using System;
using NetFwTypeLib;

namespace MelleVik.Aplicacao.HostWCF.ServicoWCF
{
    public static class ControlerFirewall
    {
        /// <summary>
        /// CLSID passed to FirewallCom to get the manager type; GetFirewallManager is its only
        /// reader.
        /// </summary>
        private const string CLSID_FIREWALL_MANAGER = "{304CE942-6E39-40D8-943A-B913C40C9CD4}";
        private const string PROGID_AUTHORIZED_APPLICATION = "HNetCfg.FwAuthorizedApplication";
        private const string PROGID_OPEN_PORT = "HNetCfg.FWOpenPort";
    
        /// <summary>
        /// Creates a new manager instance on every call. The as cast yields null when the created
        /// object lacks INetFwMgr, and the caller then fails on its first member access.
        /// </summary>
        private static INetFwMgr GetFirewallManager()
        {
            Type objectType = FirewallCom.GetTypeFromCLSID(new Guid(CLSID_FIREWALL_MANAGER));
            return Activator.CreateInstance(objectType) as INetFwMgr;
        }

        /// <summary>
        /// Reports whether the current profile has the firewall switched on. Any COM or lookup
        /// failure reads as false, so a caller that gates rule creation on this result skips it
        /// when the firewall cannot be reached.
        /// </summary>
        public static bool FirewallAtivo()
        {
            try
            {

                INetFwMgr fwMgr = GetFirewallManager();
                return fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
            }
            catch (Exception )
            {
                return false;
            }
        }
        
        /// <summary>
        /// Adds an enabled program exception for the given executable path to the current profile.
        /// The rule object is created and filled before the try, so a failure there propagates as
        /// an exception. Only a failure while adding the rule or clearing ExceptionsNotAllowed
        /// returns false.
        /// </summary>
        public static bool AuthorizeApplication
        (
            string title,
            string applicationPath,
            NET_FW_SCOPE_ scope,
            NET_FW_IP_VERSION_ ipVersion
        )
        {
            //Instancio a classe de NetFwAuthorizedApplication para poder adicionar uma aplicação ao Firewall
            Type type = FirewallCom.GetTypeFromProgID(PROGID_AUTHORIZED_APPLICATION);
            INetFwAuthorizedApplication auth = Activator.CreateInstance(type) as INetFwAuthorizedApplication;

            auth.Name = title;
            auth.ProcessImageFileName = applicationPath;
            auth.Scope = scope;
            auth.IpVersion = ipVersion;
            auth.Enabled = true;

            //Obtem o gerenciador de Profile/default do firewall
            INetFwMgr fwMgr = GetFirewallManager();

            try
            {
                //Adiciona a aplicação na lista de exceções
                fwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(auth);
                // Runs only after Add has succeeded, so a failed Add leaves the profile's
                // ExceptionsNotAllowed flag as it was.
                fwMgr.LocalPolicy.CurrentProfile.ExceptionsNotAllowed = false;

                return true;
            }
            catch (Exception )
            {            
                return false;                
            }          
            
        }

        /// <summary>
        /// Follows the same steps and failure rules as AuthorizeApplication, but adds an open-port
        /// rule for portNo with the given protocol.
        /// </summary>
        public static bool GloballyOpenPort
        (
            string title,
            int portNo,
            NET_FW_SCOPE_ scope,
            NET_FW_IP_PROTOCOL_ protocol,
            NET_FW_IP_VERSION_ ipVersion
        )
        {
            //Instancio a classe de NetFwOpenPort para poder liberar uma porta 'tcp' ou 'udp' no Firewall
            Type type = FirewallCom.GetTypeFromProgID(PROGID_OPEN_PORT);
            INetFwOpenPort port = Activator.CreateInstance(type) as INetFwOpenPort;

            port.Name = title;
            port.Port = portNo;
            port.Scope = scope;
            port.Protocol = protocol;
            port.IpVersion = ipVersion;

            //Obtem o gerenciador de Profile/default do firewall
            INetFwMgr fwMgr = GetFirewallManager();


            try
            {
                //Libera a porta de comunicação
                fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts.Add(port);
                fwMgr.LocalPolicy.CurrentProfile.ExceptionsNotAllowed = false;

                return true;
            }
            catch (Exception )
            {
                return false;               
            }          
      
        }     

        /// <summary>
        /// Returns true when at least one rule name contains regra as a substring. For example,
        /// "HostNFe" matches both "HostNFe" and "HostNFe TCP". The loop visits every rule without
        /// stopping early. Any failure, including creating the policy object, is rethrown as
        /// ApplicationException carrying the original message.
        /// </summary>
        public static bool ChecarExistenciaRegra(string regra)
        {
            try
            {
                Type tNetFwPolicy2 = FirewallCom.GetTypeFromProgID("HNetCfg.FwPolicy2");
                INetFwPolicy2 fwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(tNetFwPolicy2);

                int CurrentProfileTypes = fwPolicy2.CurrentProfileTypes;

                bool existeRegra = false;

                // Enumeration works through the custom marshaler declared on
                // INetFwRules.GetEnumerator.
                foreach (INetFwRule item in fwPolicy2.Rules)
                {
                    if (item.Name.IndexOf(regra) != -1)
                    {
                        existeRegra = true;
                    }
                }

                return existeRegra;
            }
            catch (Exception _Exception)
            {
                throw new ApplicationException("Erro ao remover regras de liberação no Firewall: " + Environment.NewLine + _Exception.Message);
            }
          
        }      
    }
}
