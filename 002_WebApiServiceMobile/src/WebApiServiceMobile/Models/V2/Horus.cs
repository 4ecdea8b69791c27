/*
 * Serves the Horus map screens over SQL Server: it checks whether a user may log in and which
 * units and companies they see, lists technicians and sellers with their live status, and moves
 * service orders to another technician. Every query opens its own connection from
 * Funcoes.ConnString(false), except the overload of AlterarTecnicoOs that takes a caller's
 * connection and transaction. Login runs liberaHorus, then the password check, then the profile
 * query, then the unit query, so a blocked module or a wrong password stops it before any profile
 * data is read. The V2 listing methods turn the type of each person's latest notification into one
 * of four status strings, which the optional status filter then matches.
 */
using FluorineFx;
using MyApp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Stateless service class with no fields. Each method builds its own connections and objects,
    /// so instances can be created freely and the static and instance members do not share any
    /// state.
    /// </summary>
    public class Horus
    {
        #region ValidarConfiguracoes

        /// <summary>
        /// Loads the profile of a V2 login together with its login company and that company's
        /// address. It reads only the first matching row. If no row matches, the returned object
        /// has only an empty message list and every other field left at its default.
        /// </summary>
        public UsuarioLogadoV2 BuscarConfiguracoesUsuario(string usuario)
        {
            try
            {
                var usuarioLogado = new UsuarioLogadoV2();
                usuarioLogado.mensagensLogin = new List<Mensagem>();

                // The connection is opened and disposed inside this using block, so every value
                // needed later is copied out before the reader closes.
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(String.Format(@"
                        SELECT
	                        S.Empresa,
                            S.Usuário,
	                        S.NívelLiberação,
	                        S.VisualizaVendedores,
	                        S.VisualizaTecnico,
	                        S.VisualizaOs,
                            S.AcessaHorus,
	                        S.AcessaRoteirizacaoOs,
                            S.EmailCadastro,
                            S.HorusOcultaValores,
	                        E.Conciliadora,
	                        E.Unidade,
	                        E.CEP,
                            E.CodEmpresa, 
                            E.Fantasia, 
                            E.RazãoSocial,
                            E.Endereço, E.Bairro, E.Município Cidade, E.Uf Estado, E.Cep
                        FROM SENHAS S
                            LEFT JOIN Empresas E ON E.CodEmpresa = S.Empresa
                            LEFT JOIN Unidades U ON U.CodUnidade = E.Unidade
	                    WHERE {0} = @usuario", usuario.Contains('@') ? "S.EmailCadastro" : "Usuário"), conn))
                    {
                        cmd.Parameters.Add("@usuario", SqlDbType.VarChar).Value = usuario;
                        cmd.Connection = conn;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // A single Read means a duplicate e-mail or user name picks whichever
                            // row SQL Server returns first, because the query has no ORDER BY.
                            if (reader.Read())
                            {
                                usuarioLogado.usuario = Convert.ToString(Funcoes.DbNull(reader, "Usuário"));
                                usuarioLogado.emailCadastro = Convert.ToString(Funcoes.DbNull(reader, "EmailCadastro"));
                                // Funcoes.DbNull wraps each column read before the Convert call,
                                // and the boolean flags read here are what ValidarConfiguracoes
                                // checks afterwards.
                                usuarioLogado.nivelLiberacao = Convert.ToInt32(Funcoes.DbNull(reader, "NívelLiberação"));
                                usuarioLogado.permiteAcessoHorus = Convert.ToBoolean(Funcoes.DbNull(reader, "AcessaHorus"));
                                usuarioLogado.visualizaTecnico = Convert.ToBoolean(Funcoes.DbNull(reader, "VisualizaTecnico"));
                                usuarioLogado.visualizaVendedor = Convert.ToBoolean(Funcoes.DbNull(reader, "VisualizaVendedores"));
                                usuarioLogado.visualizaOs = Convert.ToBoolean(Funcoes.DbNull(reader, "VisualizaOs"));
                                usuarioLogado.acessaRoteirizacaoOs = Convert.ToBoolean(Funcoes.DbNull(reader, "AcessaRoteirizacaoOs"));
                                usuarioLogado.HorusOcultaValores = Convert.ToBoolean(Funcoes.DbNull(reader, "HorusOcultaValores"));
                                usuarioLogado.empresaLogin = new EmpresaV2();
                                // Company fields use the DefaultInt/DefaultString extensions
                                // instead of DbNull. Because of the LEFT JOINs, a user with no
                                // company still yields a row whose company columns are NULL.
                                usuarioLogado.empresaLogin.codigo = reader["CodEmpresa"].DefaultInt();
                                usuarioLogado.empresaLogin.codigoUnidade = reader["Unidade"].DefaultInt();
                                usuarioLogado.empresaLogin.nome = reader["RazãoSocial"].DefaultString();
                                usuarioLogado.empresaLogin.fantasia = reader["Fantasia"].DefaultString();
                                // The SQL renames Município to Cidade and Uf to Estado, so the
                                // reader is read under those aliases here. RazãoSocial is passed
                                // again as the last argument of the address mapper.
                                usuarioLogado.empresaLogin.endereco = HorusModels.Endereco.MapCompanyToModel(
                                    Convert.ToString(Funcoes.DbNull(reader, "Endereço")),
                                    Convert.ToString(Funcoes.DbNull(reader, "Bairro")),
                                    Convert.ToString(Funcoes.DbNull(reader, "Cidade")),
                                    Convert.ToString(Funcoes.DbNull(reader, "Estado")),
                                    Convert.ToString(Funcoes.DbNull(reader, "Cep")),
                                    Convert.ToString(Funcoes.DbNull(reader, "RazãoSocial"))
                                );
                            }
                        }
                    }
                }

                return usuarioLogado;
            }
            catch (Exception ex)
            {
                // The error is logged with the method and class names taken by reflection, then
                // rethrown so the caller still sees the failure.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Returns an empty string when the profile may use the map, otherwise a user-facing
        /// message. Horus access is checked first, so a user without it gets that message even when
        /// every visibility flag is also off.
        /// </summary>
        public string ValidarConfiguracoes(UsuarioLogadoV2 usuario)
        {
            try
            {
                if (!usuario.permiteAcessoHorus)
                {
                    // The login name is upper-cased for the message. A profile whose usuario is
                    // null fails here, and the exception is logged and rethrown by the catch
                    // below.
                    return String.Format("O usuário {0} não tem acesso ao Horus!", usuario.usuario.ToUpper());
                }

                // The map needs at least one of four views: routing, technicians, sellers or
                // service orders. Only when all four flags are false is the user rejected.
                if (!usuario.acessaRoteirizacaoOs && !usuario.visualizaTecnico && !usuario.visualizaVendedor && !usuario.visualizaOs)
                {
                    return String.Format("O usuário {0} não tem acesso a visualização das informações no Mapa, verifique o Cadastro do Usuário!", usuario.usuario.ToUpper());
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        } 

        #endregion

        #region ValidarUnidades

        /// <summary>
        /// Checks that a user has at least one released unit and a login company, throwing
        /// InvalidRuleException otherwise. The identifier follows the same rule as
        /// BuscarConfiguracoesUsuario: a value containing '@' is matched by e-mail, anything else
        /// by user name.
        /// </summary>
        public void ValidarUnidades(string usuario)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    // The string.Format chooses which column is compared, while the value is
                    // always bound through @Usuario.
                    string sql = string.Format(@"
                        SELECT
                            SenhasUnidades.Usuário, SenhasUnidades.Unidade, S.Empresa
                        FROM SenhasUnidades
                        INNER JOIN Senhas S ON S.Usuário = SenhasUnidades.Usuário
                        WHERE 
                            {0}
                    ", usuario.Contains('@') ? "S.EmailCadastro = @Usuario" : "SenhasUnidades.Usuário = @Usuario");
                    cmd.CommandText = sql;
                    cmd.Connection = conn;
                    // The (object) cast is redundant for Value, which is object-typed, so the
                    // parameter holds the plain string.
                    cmd.Parameters.Add("@Usuario", SqlDbType.VarChar).Value = (object)usuario;
                    using (DataTable dataTable = new DataTable())
                    {
                        dataTable.Load(cmd.ExecuteReader());
                        // Only the first row matters. It returns at once after checking Empresa,
                        // so the remaining unit rows are never examined and the company check runs
                        // against whichever row comes first.
                        foreach (DataRow row in dataTable.Rows)
                        {
                            // DefaultInt turns a NULL Empresa into 0, so a user without a login
                            // company is rejected here even when units exist.
                            if (Convert.ToInt32(row["Empresa"].DefaultInt()) == 0)
                            {
                                throw new InvalidRuleException(string.Format("O usuário {0} não possui empresa de login, informe a empresa no Cadastro do Usuário!", usuario.ToUpper()));
                            }
                            return;
                        }
                        // This line is reached only when the result set is empty, which means the
                        // user has no row in SenhasUnidades.
                        throw new InvalidRuleException(string.Format("O usuário {0} não possui unidades liberadas para acesso!", usuario));
                    }
                }
            }
        }

        #endregion

        #region ValidarModulo

        /// <summary>
        /// Confirms that the user has at least one unit and that at least one of those units has
        /// the HORUS segment. The segment filtering is done by Unidade.ValidarUnidadesComSegmento.
        /// Both failures throw InvalidRuleException, which the catch logs and rethrows.
        /// </summary>
        public void ValidarModulo(string usuario)
        {
            try
            {
                var unidades = Unidade.BuscarUnidades(usuario);

                // The count check happens before the segment filter, so a user with no units gets
                // the "no unit" message rather than the "module not contracted" one.
                if (unidades.Count() == 0)
                {
                    throw new InvalidRuleException("O usuário não possui unidade liberada para acesso.");
                }

                var unidadesComSegmento = Unidade.ValidarUnidadesComSegmento(
                    unidades,
                    Unidade.SegmentoUnidade.HORUS
                );

                if (unidadesComSegmento.Count() == 0)
                {
                    throw new InvalidRuleException("O Módulo não esta contratado, caso deseje usar essa aplicação entre em contato com nosso atendimento para contratação.");
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        #endregion

        #region ValidarUsuario

        /// <summary>
        /// Entry point of the older login flow. It reads the AcessaHorus flag for the user name,
        /// then hands off to validaSenha. Any failure comes back as a plain Exception whose message
        /// has " - " and the exception's Source appended.
        /// </summary>
        public UsuarioLogado validaAcessoUsuarioHorus(string usuario, string senha, int codUnidade = 0, string versaoApp = "")
        {
            try
            {
                // Funcoes.Pesquisa receives a raw WHERE fragment, so single quotes in the name are
                // doubled to keep the literal closed: O'NEIL becomes 'O''NEIL'. A null user name
                // is treated as an empty string here.
                if (!Convert.ToBoolean(Funcoes.Pesquisa("AcessaHorus", "Senhas", "Usuário='" + (usuario ?? string.Empty).Replace("'", "''") + "'", false)))
                {
                    throw new Exception("O usuário não tem acesso ao Horus!");
                }
                return validaSenha(usuario, senha, codUnidade, versaoApp);
            }
            catch (Exception ex)
            {
                // validaSenha already wraps its own errors the same way, so a password failure
                // ends up with two suffixes. For example, "Senha inválida!" becomes "Senha
                // inválida! - src - src", where src stands for the Source of each exception.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Runs the full login. Module release is checked first (skipped for ADMIN), then the
        /// password, then folder setup, then the profile query, then the unit and company query,
        /// and finally the login is logged. The order makes a user whose unit lacks the module fail
        /// before their password is even compared.
        /// </summary>
        public UsuarioLogado validaSenha(string usuario, string senha, int codUnidade, string versaoApp)
        {
            try
            {
                // ADMIN is compared ignoring case and skips liberaHorus, so that account can log
                // in whatever modules its unit has.
                if (!usuario.Equals("ADMIN", StringComparison.OrdinalIgnoreCase))
                    liberaHorus(usuario, codUnidade);
                validaUsuarioESenha(usuario, senha);
                // Funcoes.geraEstruturaPastas runs only after the password check has passed, so
                // failed logins never reach it.
                Funcoes.geraEstruturaPastas();
                var usuarioLogado = new UsuarioLogado();
                usuarioLogado.mensagensLogin = new List<Mensagem>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    // This lookup is by user name only and has no e-mail alternative, unlike
                    // BuscarConfiguracoesUsuario. U.DesativarHorus is selected but not read below.
                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT
	                        S.Empresa,
	                        S.NívelLiberação,
	                        S.VisualizaVendedores,
	                        S.VisualizaTecnico,
	                        S.VisualizaOs,
	                        S.AcessaRoteirizacaoOs,
	                        E.Conciliadora,
	                        E.Unidade,  
	                        E.Fantasia,
	                        E.CEP,
	                        U.DesativarHorus
                        FROM SENHAS S
                            LEFT JOIN Empresas E ON E.CodEmpresa = S.Empresa
                            LEFT JOIN Unidades U ON U.CodUnidade = E.Unidade
	                    WHERE Usuário = @usuario", conn))
                    {
                        cmd.Parameters.Add("@usuario", SqlDbType.VarChar).Value = (object)usuario;
                        cmd.Connection = conn;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // The user name is set only inside this branch, so it stays unset
                                // when no profile row is found.
                                usuarioLogado.usuario = usuario;
                                usuarioLogado.empresaLogin = Convert.ToInt32(Funcoes.DbNull(reader, "Empresa"));
                                usuarioLogado.unidadeLogin = Convert.ToInt32(Funcoes.DbNull(reader, "Unidade"));
                                usuarioLogado.empresaLoginNome = Convert.ToString(Funcoes.DbNull(reader, "Fantasia"));
                                usuarioLogado.nivelLiberacao = Convert.ToInt32(Funcoes.DbNull(reader, "NívelLiberação"));
                                usuarioLogado.visualizaVendedores = Convert.ToBoolean(Funcoes.DbNull(reader, "VisualizaVendedores"));
                                usuarioLogado.visualizaTecnico = Convert.ToBoolean(Funcoes.DbNull(reader, "VisualizaTecnico"));
                                usuarioLogado.visualizaOs = Convert.ToBoolean(Funcoes.DbNull(reader, "VisualizaOs"));
                                usuarioLogado.acessaRoteirizacaoOs = Convert.ToBoolean(Funcoes.DbNull(reader, "AcessaRoteirizacaoOs"));

                                // Geolocation depends on the company's CEP. A valid CEP is
                                // resolved to coordinates through Endereco.buscaEnderecoCEP and
                                // adds an info message. Anything that Util.RegexUtil.ValidarCep
                                // rejects adds an error message instead and leaves latitude and
                                // longitude at their defaults.
                                string cep = Convert.ToString(Funcoes.DbNull(reader, "CEP"));
                                if (Util.RegexUtil.ValidarCep(cep))
                                {
                                    Endereco endereco = new Endereco().buscaEnderecoCEP(cep, true, true, usuario);
                                    usuarioLogado.latitude = endereco.geoLatitude;
                                    usuarioLogado.longitude = endereco.geoLongitude;
                                    usuarioLogado.mensagensLogin.Add(new Mensagem { mensagem = "" +
                                        "Para melhor usufluir das funcionalidades do sistema Hórus, " +
                                        "habilite o georreferenciamento no mobile dentro do sistema Service.", tipo = "info" });
                                }
                                else
                                {
                                    // The company code is zero-padded to four digits in the
                                    // message, so company 45 appears as "[0045]".
                                    usuarioLogado.mensagensLogin.Add(new Mensagem { mensagem = $"A empresa [{usuarioLogado.empresaLogin.ToString().PadLeft(4, '0')}] " +
                                        $"não possui um CEP válido, não foi possível obter as informações de Georeferenciamento, corrija a informação no cadastro da empresa", tipo = "erro" });
                                }
                            }
                        }
                    }
                }
                // Second pass: lists every unit released to the user in SenhasUnidades, together
                // with each company in those units. The result feeds the unit selector and the
                // company selector.
                var unidadesLogin = new List<UnidadesLogin>();
                var conciliadoras = new List<EmpresasConciliadoras>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // Appending thirteen X characters and taking the left 13 ensures ModLib is
                        // at least 13 characters long, so the Substring(12, 1) below stays in
                        // range even for short values.
                        cmd.CommandText = @"SELECT Empresas.CodEmpresa, Empresas.RazãoSocial, Unidades.Unidade, Unidades.codUnidade, Left(Unidades.ModLib+'XXXXXXXXXXXXX',13) AS ModLib FROM Empresas
                                            INNER JOIN Unidades ON(Empresas.unidade = Unidades.codUnidade)
                                            INNER JOIN SenhasUnidades ON(Unidades.CodUnidade = SenhasUnidades.Unidade)
                                            WHERE SenhasUnidades.Usuário = @usuario";
                        cmd.Parameters.Add("@usuario", SqlDbType.VarChar).Value = (object)usuario;
                        cmd.Connection = conn;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // When the 13th ModLib character is anything other than "A", the
                                // unit is kept only if Funcoes.usaKitMobile accepts its
                                // zero-padded code (unit 7 is checked as "0007"). Otherwise the
                                // whole row is skipped, so neither its unit nor its company is
                                // listed.
                                if (Funcoes.DbNull(reader, "ModLib").ToString().Substring(12, 1) != "A")
                                {
                                    var codUnidadeLib = Convert.ToInt32(Funcoes.DbNull(reader, "codUnidade"));
                                    if (!Funcoes.usaKitMobile(codUnidadeLib.ToString().PadLeft(4, '0')))
                                        continue;
                                }

                                var unidadeLogin = new UnidadesLogin
                                {
                                    codUnidade = Convert.ToInt32(Funcoes.DbNull(reader, "codUnidade")),
                                    unidade = Funcoes.DbNull(reader, "Unidade").ToString()
                                };

                                // Each company row repeats its unit, and Contains keeps the unit
                                // list free of duplicates. This depends on how UnidadesLogin
                                // defines equality.
                                if (!unidadesLogin.Contains(unidadeLogin))
                                    unidadesLogin.Add(unidadeLogin);

                                // Companies are not de-duplicated. Every joined row adds one
                                // entry, and the entry matching the user's login company is marked
                                // selected.
                                var empresaConciliadora = new EmpresasConciliadoras
                                {
                                    codEmpresa = Convert.ToInt32(Funcoes.DbNull(reader, "CodEmpresa")),
                                    unidade = Convert.ToInt32(Funcoes.DbNull(reader, "codUnidade"))
                                };

                                empresaConciliadora.selected = empresaConciliadora.codEmpresa == usuarioLogado.empresaLogin;
                                // Builds the selector label from the zero-padded code and the
                                // upper-cased company name. For example, company 12 named "Loja
                                // centro" becomes "0012 - LOJA CENTRO".
                                empresaConciliadora.label = empresaConciliadora.codEmpresa.ToString().PadLeft(4, '0') + " - " + Convert.ToString(Funcoes.DbNull(reader, "RazãoSocial")).ToUpper();
                                conciliadoras.Add(empresaConciliadora);
                            }
                        }
                    }
                }
                usuarioLogado.conciliadoras = conciliadoras;
                usuarioLogado.unidadesLogin = unidadesLogin;
                // The login log uses the codUnidade passed in by the caller, not the unit found in
                // the profile, together with the app version and the "Horus" tag.
                Login.GravarLog(usuarioLogado.usuario.ToUpper(), "Login", versaoApp, "Horus", codUnidade);
                return usuarioLogado;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Throws on a wrong password and returns quietly on success. Only the typed password is
        /// upper-cased, so the stored password decrypted by Funcoes.DescriptografaSenha and also
        /// upper-cased compares ignoring case.
        /// </summary>
        private static void validaUsuarioESenha(string usuario, string senha)
        {
            // For ADMIN there is no stored password. The expected value is
            // Funcoes.CriptografaSenha of the current date formatted "ddMM", so it changes every
            // day at midnight; on 5 March the input text is "0503". That expected value is not
            // upper-cased.
            if (usuario.ToUpper().Equals("ADMIN") && !senha.ToUpper().Equals(Funcoes.CriptografaSenha(string.Format("{0:ddMM}", (object)DateTime.Now))))
                throw new Exception("Senha inválida!");
            if (!usuario.ToUpper().Equals("ADMIN"))
            {
                // The stored SenhaSis is fetched through the same raw WHERE fragment with doubled
                // quotes and then decrypted. An empty result is taken to mean the user does not
                // exist.
                string str = Funcoes.DescriptografaSenha(Convert.ToString(Funcoes.Pesquisa("SenhaSis", "Senhas", "Usuário='" + usuario.Replace("'", "''") + "'", false))).ToUpper();
                if (str.Equals(""))
                    throw new Exception("Usuário não encontrado!");
                if (!senha.ToUpper().Equals(str))
                    throw new Exception("Senha inválida!");
            }
        }

        /// <summary>
        /// Throws when the user's unit is allowed neither by version, nor by segment, nor by the
        /// mobile kit. When codUnidade is 0, the unit is first looked up from the user's login
        /// company.
        /// </summary>
        private static void liberaHorus(string usuario, int codUnidade = 0)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        if (codUnidade == 0)
                        {
                            cmd.CommandText = @"SELECT Empresas.Unidade
                                                FROM Unidades 
                                                INNER JOIN Empresas ON Empresas.Unidade = Unidades.CodUnidade
                                                INNER JOIN Senhas ON Empresas.CodEmpresa = Senhas.Empresa
                                                WHERE Senhas.Usuário = @usuario";
                            cmd.Parameters.Add("@usuario", SqlDbType.VarChar).Value = (object)usuario;
                            cmd.Connection = conn;
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                // Every row overwrites codUnidade, so if the join returned several
                                // rows the last one wins. If it returns none, codUnidade stays 0
                                // and the checks below run against "0000".
                                while (reader.Read())
                                {
                                    codUnidade = Convert.ToInt32(Funcoes.DbNull(reader, "Unidade"));
                                }
                            }
                        }
                        // The unit code is zero-padded to four digits because the Funcoes checks
                        // take that form: unit 15 becomes "0015".
                        string vUnidade = codUnidade.ToString().PadLeft(4, '0');
                        string versao = Funcoes.ObterVersao(vUnidade);
                        bool valida = Funcoes.ValidaSegmento(27, vUnidade);
                        // Access is refused only when all three checks fail: the version is not
                        // PREMIUM, Funcoes.ValidaSegmento(27, ...) is false, and
                        // Funcoes.usaKitMobile is false. The SERVICE version gets the "not
                        // contracted" message and every other version gets the "buy the module"
                        // message.
                        if (versao != "PREMIUM" && !valida && !Funcoes.usaKitMobile(vUnidade))
                        {
                            if (versao == "SERVICE")
                                throw new Exception("Módulo não contratado, caso deseje usar essa aplicação entre em contato com nosso atendimento para contratação.");
                            else
                                throw new Exception("Adquira o módulo Hórus para acessar a Tela. Por favor entre em contato com o Comercial Exemplo Softwares!");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Wraps the refusal message with " - " and the Source, which validaSenha then
                    // wraps again.
                    throw new Exception(ex.Message + " - " + ex.Source);
                }
            }
        }
        #endregion

        #region Vendedores
        /// <summary>
        /// Lists the active sellers (Tipo 'V') of one unit, ordered by name, each with the newest
        /// GeoLocalização event as last position. A seller with no geolocation gets whatever
        /// DefaultDateTime returns for NULL.
        /// </summary>
        public static List<Vendedores> listaVendedoresHorus(long codUnidade)
        {
            try
            {
                var vendedorHorus = new List<Vendedores>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = @"SELECT CodCliente, Nome, Tipo, GeCom,
                                                (Select Max(DataEvento) From GeoLocalização Where CodCliente=Clientes.CodCliente) As UltimaPosicao 
                                            FROM Clientes 
                                            WHERE Tipo='V' AND Unidade= @codUnidade AND Isnull(Inativo,0)=0 ORDER BY Nome";
                        // The unit comes in as long and is bound to an Int parameter, so a value
                        // outside the int range fails when the command runs.
                        cmd.Parameters.Add("@codUnidade", SqlDbType.Int).Value = codUnidade;
                        cmd.Connection = conn;
                        using (DataTable dataTable = new DataTable())
                        {
                            dataTable.Load(cmd.ExecuteReader());

                            foreach (DataRow reader in dataTable.Rows)
                            {
                                var vendedor = new Vendedores();
                                vendedor.codCliente = reader["CodCliente"].DefaultInt();
                                vendedor.nomeCliente = reader["Nome"].DefaultString();
                                vendedor.ultimaPosicao = reader["UltimaPosicao"].DefaultDateTime();
                                vendedor.gecom = reader["GeCom"].DefaultInt();
                                vendedorHorus.Add(vendedor);
                            }
                        }
                    }
                }

                return vendedorHorus;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        #endregion

        #region Tecnicos
        public List<Tecnicos> listaTecnicosHorus(long codUnidade)
        {
            try
            {
                var listaTecnicos = new List<Tecnicos>();

                string paramenters = "";
                string paramenter = "";
                int i = 1;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // OUTER APPLY takes each technician's newest notification that has a
                        // spreadsheet number. The order, customer and status shown for the
                        // technician come from that notification's order, and are NULL when there
                        // is none.
                        cmd.CommandText = @"SELECT t.CodCliente, t.Nome, UltNotifica.Data, UltNotifica.TipoNotificação, UltNotifica.PlanílhaOS, Ordem, Cliente, c.Nome NomeCliente,
                                            DataAbertura, Status, 
                                            (Select TOP 1 DataEvento From GeoLocalização Where CodCliente=t.CodCliente ORDER BY DataEvento desc) As UltimaPosicao 
                                            FROM Clientes t
                                            OUTER APPLY (SELECT TOP 1 Data, TipoNotificação, PlanílhaOS 
			                                            FROM OSNotificações 
			                                            WHERE OSNotificações.Técnico=t.CodCliente AND Isnull(PlanílhaOS,0)<>0 
			                                            Order By Data DESC) AS UltNotifica 
                                            LEFT JOIN OSs ON (OSs.Planílha = UltNotifica.PlanílhaOS)
                                            LEFT JOIN Clientes c ON (c.CodCLiente = OSs.CLiente) 
                                            WHERE t.Tipo='Z' AND t.Unidade= @codUnidade AND Isnull(t.Inativo,0)=0 
                                            ORDER BY t.Nome";
                        cmd.Parameters.Add("@codUnidade", SqlDbType.Int).Value = codUnidade;
                        cmd.Connection = conn;
                        using (DataTable dataTable = new DataTable())
                        {
                            dataTable.Load(cmd.ExecuteReader());

                            foreach (DataRow reader in dataTable.Rows)
                            {
                                // One parameter per technician row is added to the same command,
                                // numbered from 1. The second query reuses cmd, so these
                                // parameters and @codUnidade are still bound when it runs.
                                paramenter = "@codTecnico" + i;

                                cmd.Parameters.Add(paramenter, SqlDbType.Int).Value = reader["CodCliente"].DefaultInt();

                                // A comma is added only while more rows remain. With three rows
                                // the list is "@codTecnico1, @codTecnico2, @codTecnico3", because
                                // at i = 3 the test 3 > 3 is false.
                                paramenters += dataTable.Rows.Count > i ? paramenter + ", " : paramenter;
                                i++;

                                var tecnico = new Tecnicos();
                                tecnico.codCliente = reader["CodCliente"].DefaultInt();
                                tecnico.nomeCliente = reader["Nome"].DefaultString();
                                tecnico.ordem = reader["Ordem"].DefaultString();
                                tecnico.clienteOS = reader["Cliente"].DefaultInt();
                                tecnico.nomeClienteOS = reader["NomeCliente"].DefaultString();
                                tecnico.statusOS = reader["Status"].DefaultString();

                                // Maps the status of the last notified order: "B" or "F" becomes
                                // Fechada, "C" becomes Cancelada, and anything else, empty
                                // included, becomes Aberta.
                                if (tecnico.statusOS == "B" || tecnico.statusOS == "F")
                                {
                                    tecnico.statusOS = "Fechada";
                                }
                                else if (tecnico.statusOS == "C")
                                {
                                    tecnico.statusOS = "Cancelada";
                                }
                                else
                                {
                                    tecnico.statusOS = "Aberta";
                                }
                                tecnico.ultimaPosicao = reader["UltimaPosicao"].DefaultDateTime();
                                tecnico.ultimaNotifica = reader["Data"].DefaultDateTime();
                                tecnico.tipoNotifica = reader["TipoNotificação"].DefaultString();

                                // The lists start empty so that orders from the second query can
                                // be appended to them directly.
                                tecnico.ossAbertas = new List<OSsTecnicos>();
                                tecnico.ossAtrasadas = new List<OSsTecnicos>();

                                listaTecnicos.Add(tecnico);
                            }
                        }

                        // With no technicians the IN lists would be empty, which is invalid SQL.
                        // Using "0" keeps the query valid, and it then matches no technician code
                        // 0.
                        paramenters = paramenters != "" ? paramenters : "0";
                        // Only open orders (Status 'A') are returned, and only when the main or an
                        // auxiliary technician is in the list and the order's company belongs to
                        // the unit. When the order has an alternate address (CodEndereço not 0),
                        // the address and coordinates come from ClientesEndereços, otherwise from
                        // the customer. Prazo is DataEntrega for unscheduled orders and DataAgenda
                        // + FimAgenda + 2 for scheduled ones.
                        cmd.CommandText = @"SELECT OSs.codInterno, Status, Ordem, Cliente, OSs.Planílha, OSs.Empresa, OSs.Técnico, Agendada, DataAbertura, DataEntrega, DataAgenda, FimAgenda,
                                    Case Isnull(OSs.CodEndereço,0) When 0 Then cli.Latitude Else ce.Latitude End As Latitude, 	 
                                    Case Isnull(OSs.CodEndereço,0) When 0 Then cli.Longitude Else ce.Longitude End As Longitude,
                                    Case Isnull(OSs.CodEndereço,0) When 0 Then cli.Endereço Else ce.Endereço End As Endereço, 	
		                            Case Isnull(OSs.CodEndereço,0) When 0 Then cli.NumCasa Else ce.NumCasa End As NumCasa, 	
		                            Case Isnull(OSs.CodEndereço,0) When 0 Then cli.Bairro Else ce.Bairro End As Bairro, 	
		                            Case Isnull(OSs.CodEndereço,0) When 0 Then cli.Cidade Else ce.Cidade End As Cidade, 	
		                            Case Isnull(OSs.CodEndereço,0) When 0 Then cli.Estado Else ce.Estado End As Estado, 
		                            Case Isnull(OSs.CodEndereço,0) When 0 Then cli.CEP Else ce.CEP End As CEP, 		
		                            Case Isnull(OSs.CodEndereço,0) When 0 Then cli.ComplEndereço Else ce.Complemento End As ComplEndereço, 
                                    CASE Agendada WHEN 0 THEN DataEntrega ELSE DataAgenda +FimAgenda + 2 END AS Prazo, OSs.Observações, cli.Nome As nomeCliente, OSs.modalidade, OSs.prioridade,
										ota.Técnico AS codTecnicoAux, tecAux.nome AS nomeTecnicoAux, tec.nome AS NomeTécnico
										FROM OSs
										INNER JOIN Clientes cli ON (cli.codCliente = OSs.Cliente)
										INNER JOIN Clientes tec ON (tec.codCliente = OSs.Técnico)
										LEFT JOIN OSsTécnicosAuxiliares ota ON (ota.Planílha = OSs.Planílha)
										LEFT JOIN Clientes tecAux ON (tecAux.CodCliente = ota.Técnico)
	                                    LEFT JOIN ClientesEndereços ce ON (ce.CodInterno = OSs.CodEndereço)
										WHERE Status = 'A'
										AND (OSs.Técnico IN(" + paramenters + ") Or ota.Técnico IN(" + paramenters + @"))
                                        AND OSs.Empresa = (SELECT codEmpresa FROM Empresas WHERE Unidade = @codUnidade AND CodEmpresa = OSs.Empresa)";

                        cmd.Connection = conn;

                        using (DataTable dataTable2 = new DataTable())
                        {
                            dataTable2.Load(cmd.ExecuteReader());

                            // Each row of the LEFT JOIN with OSsTécnicosAuxiliares is a separate
                            // order object carrying at most one auxiliary technician. An order
                            // with two auxiliaries therefore appears twice in the main
                            // technician's list.
                            foreach (DataRow reader2 in dataTable2.Rows)
                            {
                                DateTime prazoOsAberta = Convert.ToDateTime(reader2["Prazo"].DefaultDateTime());
                                var oss = new OSsTecnicos();
                                oss.codInterno = reader2["codInterno"].DefaultInt();
                                oss.numOS = reader2["Ordem"].DefaultInt();
                                oss.codCliente = reader2["Cliente"].DefaultInt();
                                oss.planilha = reader2["Planílha"].DefaultInt();
                                oss.codEmpresa = reader2["Empresa"].DefaultInt();
                                oss.codTecnico = reader2["Técnico"].DefaultInt();
                                oss.tecnico = reader2["NomeTécnico"].DefaultString();
                                oss.agendada = reader2["Agendada"].DefaultInt();
                                oss.latitude = reader2["Latitude"].DefaultDouble();
                                oss.longitude = reader2["Longitude"].DefaultDouble();
                                oss.status = reader2["Status"].DefaultString();
                                oss.abertura = reader2["DataAbertura"].DefaultDateTime();
                                oss.dataAgenda = reader2["DataAgenda"].DefaultDateTime();
                                oss.dataEntrega = reader2["DataEntrega"].DefaultDateTime();
                                oss.fimAgenda = reader2["FimAgenda"].DefaultDateTime();
                                oss.observacao = reader2["Observações"].DefaultString();
                                oss.cliente = reader2["nomeCliente"].DefaultString();
                                oss.modalidade = reader2["modalidade"].DefaultString();
                                oss.prioridade = reader2["prioridade"].DefaultString();
                                // Priority "A" becomes Alta, "N" becomes Normal, and anything
                                // else, empty included, becomes Baixa.
                                oss.prioridade = oss.prioridade == "A" ? "Alta" : (oss.prioridade == "N" ? "Normal" : "Baixa");
                                oss.endereco = Funcoes.FormataEndereco(reader2);

                                // Overwrites the raw status with a display value. For open orders
                                // it is a deadline flag; scheduled orders compare only the
                                // calendar date of Prazo, so a deadline today or later is
                                // os_prazo. Unscheduled orders compare the full timestamp against
                                // now. For example, a Prazo at 09:00 today, checked at 10:00,
                                // gives os_fora_prazo.
                                if (oss.status == "" || oss.status == "A")
                                {
                                    if (oss.agendada != 0)
                                    {
                                        if (prazoOsAberta.Date == System.DateTime.Today)
                                        {
                                            oss.status = "os_prazo";
                                        }
                                        else if (prazoOsAberta.Date < System.DateTime.Today)
                                        {
                                            oss.status = "os_fora_prazo";
                                        }
                                        else
                                        {
                                            oss.status = "os_prazo";
                                        }
                                    }
                                    else if (prazoOsAberta >= System.DateTime.Now)
                                    {
                                        oss.status = "os_prazo";
                                    }
                                    else
                                    {
                                        oss.status = "os_fora_prazo";
                                    }
                                }
                                else if (oss.status == "X")
                                {
                                    oss.status = "Finalizou OS";
                                }
                                else if (oss.status == "D")
                                {
                                    oss.status = "Em Deslocamento";
                                }
                                else if (oss.status == "N")
                                {
                                    oss.status = "Chegou ao Local";
                                }
                                else
                                {
                                    oss.status = "Não confirmado";
                                }

                                oss.tecnicoAuxiliar = new List<TecnicoAuxiliar>();

                                if (reader2["codTecnicoAux"].DefaultInt() != 0)
                                {
                                    TecnicoAuxiliar tecnicoAux = new TecnicoAuxiliar();
                                    tecnicoAux.codTecnico = reader2["codTecnicoAux"].DefaultInt();
                                    tecnicoAux.nomeTecnico = reader2["nomeTecnicoAux"].DefaultString();
                                    oss.tecnicoAuxiliar.Add(tecnicoAux);
                                }

                                // Orders are attached only to a technician in the list, matched as
                                // main technician. An order found only through an auxiliary
                                // technician, whose main technician is outside the list, is still
                                // built but not attached anywhere.
                                var existeTecnico = listaTecnicos.Any(x => x.codCliente == oss.codTecnico);

                                if (existeTecnico)
                                {
                                    listaTecnicos.Find(x => x.codCliente == oss.codTecnico).ossAbertas.Add(oss);
                                }

                                // Overdue rule for unscheduled orders: the delivery date at
                                // midnight is compared with now. Any order due today or earlier
                                // counts as late, even before the end of the day.
                                if (oss.agendada == 0)
                                {
                                    if (oss.dataEntrega.Date <= DateTime.Now)
                                    {
                                        if (existeTecnico)
                                        {
                                            listaTecnicos.Find(x => x.codCliente == oss.codTecnico).ossAtrasadas.Add(oss);
                                        }
                                    }
                                }
                                else
                                {
                                    // The agenda end combines the date from DataAgenda with the
                                    // time of day from FimAgenda. For example, DataAgenda 10/03
                                    // and FimAgenda 17:30 give 10/03 17:30, and the order is late
                                    // once now passes that moment.
                                    var agenda = new DateTime(oss.dataAgenda.Year, oss.dataAgenda.Month, oss.dataAgenda.Day, oss.fimAgenda.Hour, oss.fimAgenda.Minute, oss.fimAgenda.Second);
                                    if (agenda < DateTime.Now)
                                    {
                                        if (existeTecnico)
                                        {
                                            listaTecnicos.Find(x => x.codCliente == oss.codTecnico).ossAtrasadas.Add(oss);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Returning from inside the using block still disposes the command and the
                    // connection.
                    return listaTecnicos;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
        #endregion

        #region V2 BuscarTecnico
        /// <summary>
        /// Loads one technician with their manager, latest notification, open route counts and
        /// address, and maps the notification type to a status. When no row matches, every field
        /// stays at its default, which AlterarTecnicoOs detects through an empty nome.
        /// </summary>
        public static TecnicoV2 BuscarTecnico(int codigoTecnico)
        {
            try
            {
                var tecnico = new TecnicoV2();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // The manager is taken from the order of the latest notification when it
                        // has a Gecom, otherwise from the technician's own Gecom. The route is the
                        // technician's first open ('A') route returned by SQL.
                        // NumOSsRealizadasRota counts the route's orders whose status is not 'A'.
                        var sql = $@"
                           SELECT
                                t.Unidade,
                                t.CodCliente,
                                t.Nome,
                                t.Unidade,
                                g.CodCliente as CodigoGerente,
                                g.Nome as NomeGerente,
                                UltNotifica.TipoNotificação,
                                UltNotifica.Data as DataUltNotifica,
                                UltNotifica.InfoBateria,
                                OSs.Ordem as UltimaOrdem,
                                t.Latitude, t.Longitude,t.Bairro, t.Endereço, t.NumCasa, t.Cidade, t.Estado, t.Cep,
                                Roteirizacao.CodRota as CodigoRota,
                                (
    	                            SELECT COUNT(1)
    	                            FROM OSsRotas osr
    	                            WHERE osr.CodRota = Roteirizacao.CodRota
                                ) as NumOSsRota,
                                (
    	                            SELECT COUNT(1)
    	                            FROM OSsRotas osr
    	                            WHERE osr.Status <> 'A' AND
    		                            osr.CodRota = Roteirizacao.CodRota
                                ) as NumOSsRealizadasRota
                            FROM Clientes t
                                OUTER APPLY (
                                    SELECT TOP 1 Data, TipoNotificação, PlanílhaOS, InfoBateria
			                        FROM OSNotificações
			                        WHERE OSNotificações.Técnico=t.CodCliente AND Isnull(PlanílhaOS,0)<>0
			                        Order By Data DESC) AS UltNotifica
                                LEFT JOIN OSs ON (OSs.Planílha = UltNotifica.PlanílhaOS)
                                LEFT JOIN Clientes g ON (g.CodCLiente = ISNULL(OSs.Gecom, t.Gecom))
                                LEFT JOIN RoteirizacaoOS Roteirizacao ON Roteirizacao.CodRota In (
                                    SELECT TOP 1 RoteirizacaoOS.CodRota
                                    FROM RoteirizacaoOS
                                    WHERE RoteirizacaoOS.CodTecnico = t.CodCliente AND RoteirizacaoOS.Status = 'A'
                                )
                                WHERE
                                    t.codCliente = @CodigoTecnico
                                ";
                        cmd.CommandText = sql;
                        // AddWithValue infers the parameter type from the int argument.
                        cmd.Parameters.AddWithValue("@CodigoTecnico", codigoTecnico);
                        cmd.Connection = conn;
                        using (DataTable dataTable = new DataTable())
                        {
                            dataTable.Load(cmd.ExecuteReader());

                            // The loop overwrites the same object for every row, so if the joins
                            // produced several rows the last one wins.
                            foreach (DataRow reader in dataTable.Rows)
                            {
                                tecnico.codigoUnidade = reader["Unidade"].DefaultInt();
                                tecnico.codigo = reader["CodCliente"].DefaultInt();
                                tecnico.nome = reader["Nome"].DefaultString();
                                tecnico.codigoGerente = reader["CodigoGerente"].DefaultInt();
                                tecnico.nomeGerente = reader["NomeGerente"].DefaultString();
                                tecnico.codigoRota = reader["CodigoRota"].DefaultInt();
                                tecnico.numOSsRota = reader["NumOSsRota"].DefaultInt();
                                tecnico.numOSsRealizadasRota = reader["NumOSsRealizadasRota"].DefaultInt();
                                tecnico.dataUltimaNotificacao = reader["DataUltNotifica"].DefaultString();
                                tecnico.osUltimaNotificacao = reader["UltimaOrdem"].DefaultInt();
                                tecnico.nivelBateria = reader["InfoBateria"].DefaultString();
                                tecnico.endereco = HorusModels.Endereco.MapToModel(reader);

                                var ultimoTipoEvento = reader["TipoNotificação"].DefaultString();

                                // Status comes from the latest notification type. Cancellations,
                                // Encerrada, Online and In mean disponivel; Em Deslocamento means
                                // emDeslocamento; No Local and Em Pausa mean emAtendimento.
                                // Offline, Out, an empty type and anything unknown all mean
                                // offline.
                                switch (ultimoTipoEvento)
                                {
                                    case "Cancelamento":
                                    case "Cancelou Atendimento":
                                    case "Encerrada":
                                    case "Online":
                                    case "In":
                                        tecnico.status = "disponivel";
                                        break;
                                    case "Em Deslocamento":
                                        tecnico.status = "emDeslocamento";
                                        break;
                                    case "No Local":
                                    case "Em Pausa":
                                        tecnico.status = "emAtendimento";
                                        break;
                                    case "Offline":
                                    case "Out":
                                        tecnico.status = "offline";
                                        break;
                                    default:
                                        tecnico.status = "offline";
                                        break;
                                }
                            }
                        }
                    }
                }

                return tecnico;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(string.Format("{0}", MethodBase.GetCurrentMethod().Name), ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        #endregion

        #region V2 BuscarTecnicos
        /// <summary>
        /// Lists active technicians of the given units with today's latest notification and the
        /// latest notification ever, then optionally keeps only those whose computed status is in
        /// the status list. An empty unit list removes the unit filter, and a null or empty status
        /// list keeps everyone.
        /// </summary>
        public static List<TecnicoV2> BuscarTecnicos(List<int> unidades, List<string> status = null)
        {
            try
            {
                var listaTecnicos = new List<TecnicoV2>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // UltNotificaDia is limited to today's date, so a technician with no
                        // notification today has a NULL type and ends up offline. UltNotificaGeral
                        // has no date limit and fills dataUltimaNotificacaoGeral. Routes count
                        // only if open and started within the last seven days. The phone number is
                        // the customer's of today's open order, Fone1 first and Celular otherwise.
                        var sql = $@"
                           SELECT
                                t.Unidade,
                                t.CodCliente,
                                t.Nome,
                                ISNULL(c.Fone1, c.Celular) Telefone,
                                (SELECT Top 1 senhas.nome FROM senhas WHERE ISNULL(senhas.Funcionário, 0) = t.CodCliente And ISNULL(senhas.UsuárioInativo, 0) = 0) NomeUsuario,
                                t.Unidade,
                                g.CodCliente as CodigoGerente,
                                g.Nome as NomeGerente,
                                UltNotificaDia.TipoNotificação,
                                UltNotificaDia.Data as DataUltNotificaDia,
                                UltNotificaDia.InfoBateria,
                                UltNotificaGeral.Data as DataUltNotificaGeral,
                                OSs.Ordem as UltimaOrdem,
                                OSs.CodInterno as OsCodInterno,
                                t.Latitude, t.Longitude,t.Bairro, t.Endereço, t.NumCasa, t.Cidade, t.Estado, t.Cep,
                                Roteirizacao.CodRota as CodigoRota,
                                (
    	                            SELECT COUNT(1)
    	                            FROM OSsRotas osr
    	                            WHERE osr.CodRota = Roteirizacao.CodRota
                                ) as NumOSsRota,
                                (
    	                            SELECT COUNT(1)
    	                            FROM OSsRotas osr
    	                            WHERE osr.Status <> 'A' AND
    		                            osr.CodRota = Roteirizacao.CodRota
                                ) as NumOSsRealizadasRota
                            FROM Clientes t
                                OUTER APPLY (
                                    SELECT TOP 1 Data, TipoNotificação, PlanílhaOS, InfoBateria
			                        FROM OSNotificações
			                        WHERE 
                                        OSNotificações.Técnico=t.CodCliente 
                                        AND Isnull(PlanílhaOS,0)<>0
                                        AND CAST(Data AS DATE) = CAST(GETDATE() AS DATE)
			                        Order By Data DESC) AS UltNotificaDia
                                OUTER APPLY (
                                    SELECT TOP 1 Data, TipoNotificação, PlanílhaOS, InfoBateria
			                        FROM OSNotificações
			                        WHERE 
                                        OSNotificações.Técnico=t.CodCliente 
                                        AND Isnull(PlanílhaOS,0)<>0
			                        Order By Data DESC) AS UltNotificaGeral
                                LEFT JOIN OSs ON (OSs.Planílha = UltNotificaDia.PlanílhaOS And ISNULL(OSs.MobileEncerrada, 0) <> 1 AND OSs.Status = 'A')
                                LEFT JOIN Clientes g ON (g.CodCLiente = ISNULL(OSs.Gecom, t.Gecom))
                                LEFT JOIN (Select cc.CodCliente, cc.Fone1, cc.Celular From Clientes cc) c ON (c.CodCLiente = OSs.Cliente)
                                LEFT JOIN RoteirizacaoOS Roteirizacao ON Roteirizacao.CodRota In (
                                    SELECT TOP 1 RoteirizacaoOS.CodRota
                                    FROM RoteirizacaoOS
                                    WHERE 
                                        RoteirizacaoOS.CodTecnico = t.CodCliente 
                                        AND RoteirizacaoOS.Status = 'A'
                                        AND RoteirizacaoOS.DataInicio >= DATEADD(DAY, -7, GETDATE())
                                )
                                WHERE
                                    t.Tipo='Z'
                                    AND Isnull(t.Inativo,0)=0
                                    {(unidades.Count > 0 ? $"AND t.Unidade in ({string.Join(",", unidades)})" : string.Empty)}
                                ORDER BY t.Nome";
                        // The unit codes are ints written straight into the SQL text, so this
                        // command has no parameters. Units 3 and 8 produce "AND t.Unidade in
                        // (3,8)".
                        cmd.CommandText = sql;
                        cmd.Connection = conn;
                        using (DataTable dataTable = new DataTable())
                        {
                            dataTable.Load(cmd.ExecuteReader());

                            foreach (DataRow reader in dataTable.Rows)
                            {
                                var tecnico = new TecnicoV2();
                                tecnico.codigoUnidade = reader["Unidade"].DefaultInt();
                                tecnico.codigo = reader["CodCliente"].DefaultInt();
                                tecnico.nome = reader["Nome"].DefaultString();
                                // Funcoes.RemoveCaracteresCPFCNPJ is applied to the phone text
                                // before storing it.
                                tecnico.telefone = Funcoes.RemoveCaracteresCPFCNPJ(reader["Telefone"].DefaultString());
                                tecnico.nomeUsuario = reader["NomeUsuario"].DefaultString();
                                tecnico.codigoGerente = reader["CodigoGerente"].DefaultInt();
                                tecnico.nomeGerente = reader["NomeGerente"].DefaultString();
                                tecnico.codigoRota = reader["CodigoRota"].DefaultInt();
                                tecnico.numOSsRota = reader["NumOSsRota"].DefaultInt();
                                tecnico.numOSsRealizadasRota = reader["NumOSsRealizadasRota"].DefaultInt();
                                // The two dates are stored as strings through DefaultString rather
                                // than as DateTime values.
                                tecnico.dataUltimaNotificacao = reader["DataUltNotificaDia"].DefaultString();
                                tecnico.dataUltimaNotificacaoGeral = reader["DataUltNotificaGeral"].DefaultString();
                                tecnico.osUltimaNotificacao = reader["UltimaOrdem"].DefaultInt();
                                tecnico.osUltimaNotificacaoCodInterno = reader["OsCodInterno"].DefaultInt();
                                tecnico.nivelBateria = reader["InfoBateria"].DefaultString();
                                tecnico.endereco = HorusModels.Endereco.MapToModel(reader);

                                var ultimoTipoEvento = reader["TipoNotificação"].DefaultString();

                                switch (ultimoTipoEvento)
                                {
                                    case "Cancelamento":
                                    case "Cancelou Atendimento":
                                    case "Encerrada":
                                    case "Online":
                                    case "In":
                                        tecnico.status = "disponivel";
                                        break;
                                    case "Em Deslocamento":
                                        tecnico.status = "emDeslocamento";
                                        break;
                                    case "No Local":
                                    case "Em Pausa":
                                        tecnico.status = "emAtendimento";
                                        break;
                                    case "Offline":
                                    case "Out":
                                        tecnico.status = "offline";
                                        break;
                                    default:
                                        tecnico.status = "offline";
                                        break;
                                }

                                // The filter is applied after the status is computed, so it
                                // matches the status strings listed above, for example "offline"
                                // or "emAtendimento".
                                if (status != null && status.Count() > 0)
                                {
                                    if (status.Contains(tecnico.status))
                                    {
                                        listaTecnicos.Add(tecnico);
                                    }
                                }
                                else
                                {
                                    listaTecnicos.Add(tecnico);
                                }
                            }
                        }
                    }
                }

                return listaTecnicos;
            }
            catch (Exception ex)
            {
                // The log entry carries the method name together with the comma-joined unit codes,
                // such as "BuscarTecnicos(3,8)".
                LogHandler.WriteErrorLog(string.Format("{0}({1})", MethodBase.GetCurrentMethod().Name, String.Join(",", unidades)), ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        #endregion

        #region V2 BuscarVendedores
        /// <summary>
        /// Same shape as BuscarTecnicos, but for sellers (Tipo 'V'), without route data, and with
        /// the last seller event looked up separately for each row. Units are bound as numbered
        /// parameters instead of being written into the SQL text.
        /// </summary>
        public static List<VendedorV2> BuscarVendedores(List<int> unidades, List<string> status = null)
        {
            try
            {
                var vendedores = new List<VendedorV2>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        var sql = $@"
                           SELECT
                                t.Unidade,
                                t.CodCliente,
                                t.Nome,
                                ISNULL(c.Fone1, c.Celular) Telefone,
                                (SELECT Top 1 senhas.nome FROM senhas WHERE ISNULL(senhas.Funcionário, 0) = t.CodCliente And ISNULL(senhas.UsuárioInativo, 0) = 0) NomeUsuario,
                                g.CodCliente as CodigoGerente,
                                g.Nome as NomeGerente,
                                UltNotificaDia.TipoNotificação,
                                UltNotificaDia.InfoBateria,
                                UltNotificaDia.Data as DataUltNotificaDia,
                                UltNotificaGeral.Data as DataUltNotificaGeral,
                                t.Latitude, t.Longitude,t.Bairro, t.Endereço, t.NumCasa, t.Cidade, t.Estado, t.Cep
                            FROM Clientes t
                                OUTER APPLY (
                                    SELECT TOP 1 
                                        Data, 
                                        TipoNotificação, 
                                        PlanílhaOS, 
                                        InfoBateria
                                    FROM OSNotificações
                                    WHERE 
                                        OSNotificações.Técnico = t.CodCliente 
                                        AND ISNULL(PlanílhaOS, 0) <> 0
                                        AND CAST(Data AS DATE) = CAST(GETDATE() AS DATE)
                                    ORDER BY Data DESC) AS UltNotificaDia
                                OUTER APPLY (
                                    SELECT TOP 1 
                                        Data, 
                                        TipoNotificação, 
                                        PlanílhaOS, 
                                        InfoBateria
                                    FROM OSNotificações
                                    WHERE 
                                        OSNotificações.Técnico = t.CodCliente 
                                        AND ISNULL(PlanílhaOS, 0) <> 0
                                    ORDER BY Data DESC) AS UltNotificaGeral
                                LEFT JOIN OSs ON (OSs.Planílha = UltNotificaDia.PlanílhaOS And ISNULL(OSs.MobileEncerrada, 0) <> 1 AND OSs.Status = 'A')
                                LEFT JOIN Clientes g ON (g.CodCLiente = ISNULL(OSs.Gecom, t.Gecom))
                                LEFT JOIN (Select cc.CodCliente, cc.Fone1, cc.Celular From Clientes cc) c ON (c.CodCLiente = OSs.Cliente)
                                WHERE
                                    t.Tipo='V'
                                    AND Isnull(t.Inativo,0)=0";

                        // Builds one parameter per unit. Units [3, 8] add @unidade0 = 3 and
                        // @unidade1 = 8, and the SQL gets " AND t.Unidade IN
                        // (@unidade0,@unidade1)". An empty list adds no filter.
                        if (unidades.Count > 0)
                        {
                            var parameters = new List<string>();
                            for (int i = 0; i < unidades.Count; i++)
                            {
                                var parameter = $"@unidade{i}";
                                parameters.Add(parameter);
                                cmd.Parameters.AddWithValue(parameter, unidades[i]);
                            }

                            sql += string.Format(" AND t.Unidade IN ({0})", string.Join(",", parameters));
                        }

                        // ORDER BY is appended only after the optional unit filter, because SQL
                        // requires the WHERE conditions to come before it.
                        sql += " ORDER BY t.Nome";

                        cmd.CommandText = sql;
                        cmd.Connection = conn;
                        using (DataTable dataTable = new DataTable())
                        {
                            dataTable.Load(cmd.ExecuteReader());

                            foreach (DataRow reader in dataTable.Rows)
                            {
                                var vendedor = new VendedorV2();
                                vendedor.codigoUnidade = reader["Unidade"].DefaultInt();
                                vendedor.codigo = reader["CodCliente"].DefaultInt();
                                vendedor.nome = reader["Nome"].DefaultString();
                                vendedor.telefone = Funcoes.RemoveCaracteresCPFCNPJ(reader["Telefone"].DefaultString());
                                vendedor.nomeUsuario = reader["NomeUsuario"].DefaultString();
                                vendedor.codigoGerente = reader["CodigoGerente"].DefaultInt();
                                vendedor.nomeGerente = reader["NomeGerente"].DefaultString();
                                vendedor.dataUltimaNotificacao = reader["DataUltNotificaDia"].DefaultString();
                                vendedor.dataUltimaNotificacaoGeral = reader["DataUltNotificaGeral"].DefaultString();
                                vendedor.nivelBateria = reader["InfoBateria"].DefaultString();
                                vendedor.endereco = HorusModels.Endereco.MapToModel(reader);
                                // Cliente.BuscaUltimoEventoVendedor is called once per seller row,
                                // in addition to the main query.
                                vendedor.tipoUltimoEvento = Cliente.BuscaUltimoEventoVendedor(reader["CodCliente"].DefaultInt());

                                var ultimoTipoEvento = reader["TipoNotificação"].DefaultString();

                                switch (ultimoTipoEvento)
                                {
                                    case "Cancelamento":
                                    case "Cancelou Atendimento":
                                    case "Encerrada":
                                    case "Online":
                                    case "In":
                                        vendedor.status = "disponivel";
                                        break;
                                    case "Em Deslocamento":
                                        vendedor.status = "emDeslocamento";
                                        break;
                                    case "No Local":
                                    case "Em Pausa":
                                        vendedor.status = "emAtendimento";
                                        break;
                                    case "Offline":
                                    case "Out":
                                        vendedor.status = "offline";
                                        break;
                                    default:
                                        vendedor.status = "offline";
                                        break;
                                }

                                if (status != null && status.Count() > 0)
                                {
                                    if (status.Contains(vendedor.status))
                                    {
                                        vendedores.Add(vendedor);
                                    }
                                }
                                else
                                {
                                    vendedores.Add(vendedor);
                                }
                            }
                        }
                    }
                }

                return vendedores;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(String.Format("{0}({1})", MethodBase.GetCurrentMethod().Name, String.Join(",", unidades)), ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        } 



        #endregion

        #region V2 AlterarTecnicoOs
        /// <summary>
        /// Moves an open service order to another technician and sets its Getec to the new
        /// technician's manager, then writes an order log line. It throws InvalidRuleException when
        /// the order is missing or not open, or when either technician cannot be found. It returns
        /// true when the technician is unchanged, true when a row was updated, and false when no
        /// row was affected.
        /// </summary>
        public static bool AlterarTecnicoOs(int codigoInternoOs, int codigoTecnico, string usuario)
        {
            try
            {
                bool alterado = false;

                // HorusModels.OrdemServico.BuscarOS signals a missing order with codigo 0, which
                // is why that value is checked next.
                var osBuscada = HorusModels.OrdemServico.BuscarOS(codigoInternoOs);

                if (osBuscada.codigo == 0)
                {
                    throw new InvalidRuleException($"OS com codigoInterno {codigoInternoOs} não encontrada, não foi possível alterar o técnico");
                }

                if (osBuscada.status != "A")
                {
                    throw new InvalidRuleException($"OS {osBuscada.numero} não possui status em Aberto, não foi possível alterar o técnico");
                }

                // BuscarTecnico returns an empty object instead of null for an unknown code, so
                // existence is tested through a blank nome.
                var tecnicoNovo = BuscarTecnico(codigoTecnico);

                if (string.IsNullOrWhiteSpace(tecnicoNovo.nome))
                {
                    throw new InvalidRuleException($"Técnico com código {codigoTecnico} não encontrado");
                }

                var tecnicoAtual = BuscarTecnico(osBuscada.codigoTecnico);

                if (string.IsNullOrWhiteSpace(tecnicoAtual.nome))
                {
                    throw new InvalidRuleException($"Técnico com código {osBuscada.codigoTecnico} não encontrado");
                }

                // Assigning the technician the order already has counts as success, with no update
                // and no log entry.
                if (tecnicoNovo.codigo == tecnicoAtual.codigo)
                {
                    return true;
                }

                var sqlOsSelectTecnico = @"
                    UPDATE OSs 
                    SET 
                        Técnico = @CodNovoTecnico, 
                        Getec = @CodNovoGerenteTecnico 
                    WHERE CodInterno = @CodInternoOs";

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Parameters.AddWithValue("@CodInternoOs", codigoInternoOs);
                        cmd.Parameters.AddWithValue("@CodNovoTecnico", tecnicoNovo.codigo);
                        cmd.Parameters.AddWithValue("@CodNovoGerenteTecnico", tecnicoNovo.codigoGerente);
                        cmd.CommandText = sqlOsSelectTecnico;
                        cmd.Connection = conn;
                        // The UPDATE runs through ExecuteReader, and RecordsAffected gives the
                        // number of OSs rows changed.
                        alterado = cmd.ExecuteReader().RecordsAffected > 0;
                    }
                }

                if (alterado)
                {
                    // The log text records both technicians as code-name pairs, for example
                    // "Técnico alterado de 5-ANA para 9-RUI".
                    var textoAlteracao = $"Técnico alterado de {tecnicoAtual.codigo}-{tecnicoAtual.nome} para {tecnicoNovo.codigo}-{tecnicoNovo.nome}";

                    var strLog = OSOrdemServico.GeraLog(osBuscada.planilha, usuario, textoAlteracao);
                    OSOrdemServico.GravaLog(codigoInternoOs, strLog);

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(string.Format("{0}", MethodBase.GetCurrentMethod().Name), ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Transactional version of the method above, used by AlterarTecnicosOs. The UPDATE and the
        /// log write run on the caller's connection and transaction, so they commit or roll back
        /// with the batch. The BuscarTecnico lookups open their own connections and are not part of
        /// that transaction.
        /// </summary>
        public static bool AlterarTecnicoOs(int codigoInternoOs, int codigoTecnico, string usuario, SqlConnection connection, SqlTransaction transaction)
        {
            try
            {
                bool alterado = false;

                var osBuscada = HorusModels.OrdemServico.BuscarOS(codigoInternoOs);

                if (osBuscada.codigo == 0)
                {
                    throw new InvalidRuleException($"OS com codigoInterno {codigoInternoOs} não encontrada, não foi possível alterar o técnico");
                }

                if (osBuscada.status != "A")
                {
                    throw new InvalidRuleException($"OS {osBuscada.numero} não possui status em Aberto, não foi possível alterar o técnico");
                }

                var tecnicoNovo = BuscarTecnico(codigoTecnico);

                if (string.IsNullOrWhiteSpace(tecnicoNovo.nome))
                {
                    throw new InvalidRuleException($"Técnico com código {codigoTecnico} não encontrado");
                }

                var tecnicoAtual = BuscarTecnico(osBuscada.codigoTecnico);

                if (string.IsNullOrWhiteSpace(tecnicoAtual.nome))
                {
                    throw new InvalidRuleException($"Técnico com código {osBuscada.codigoTecnico} não encontrado");
                }

                if (tecnicoNovo.codigo == tecnicoAtual.codigo)
                {
                    return true;
                }

                var sqlOsSelectTecnico = @"
                    UPDATE OSs 
                    SET 
                        Técnico = @CodNovoTecnico, 
                        Getec = @CodNovoGerenteTecnico 
                    WHERE CodInterno = @CodInternoOs";

                // The command is built with the caller's connection and transaction. A command on
                // a connection that has an open transaction must be enlisted in it, or
                // ExecuteReader throws.
                using (SqlCommand cmd = new SqlCommand(sqlOsSelectTecnico, connection, transaction))
                {
                    cmd.Parameters.AddWithValue("@CodInternoOs", codigoInternoOs);
                    cmd.Parameters.AddWithValue("@CodNovoTecnico", tecnicoNovo.codigo);
                    cmd.Parameters.AddWithValue("@CodNovoGerenteTecnico", tecnicoNovo.codigoGerente);
                    cmd.CommandText = sqlOsSelectTecnico;
                    cmd.Connection = connection;
                    // Unlike the overload above, the reader is disposed here. This matters because
                    // later commands on the same shared connection cannot run while a reader is
                    // still open.
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        alterado = reader.RecordsAffected > 0;
                    }
                }

                if (alterado)
                {
                    var textoAlteracao = $"Técnico alterado de {tecnicoAtual.codigo}-{tecnicoAtual.nome} para {tecnicoNovo.codigo}-{tecnicoNovo.nome}";

                    var strLog = OSOrdemServico.GeraLog(osBuscada.planilha, usuario, textoAlteracao);
                    // This GravaLog overload takes the connection and transaction, so the log
                    // entry is undone together with the technician change if the batch rolls back.
                    OSOrdemServico.GravaLog(codigoInternoOs, strLog, connection, transaction);

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(string.Format("{0}", MethodBase.GetCurrentMethod().Name), ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Changes the technician of several orders in one transaction at ReadUncommitted isolation
        /// and commits only after every item has succeeded. An item returning false rolls back and
        /// throws InvalidRuleException. An empty oss list commits nothing and returns true.
        /// </summary>
        public static bool AlterarTecnicosOs(AlterarTecnicosOsParams alterarTecnicosOsParams)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    var transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                    // Items are applied in list order. When the same order appears twice, the
                    // second change sees the first one through the shared transaction.
                    foreach (var altTecOs in alterarTecnicosOsParams.oss)
                    {
                        if (!AlterarTecnicoOs(altTecOs.codigoInternoOs, altTecOs.codigoTecnico, alterarTecnicosOsParams.usuario, conn, transaction))
                        {
                            transaction.Rollback();
                            throw new InvalidRuleException($"Não foi possível alterar o Técnico da Os");
                        }
                    }

                    transaction.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(string.Format("{0}", MethodBase.GetCurrentMethod().Name), ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        #endregion

        #region BuscarFiltroVendedores
        /// <summary>
        /// Returns only unit, code and name of active sellers, for filter lists, after writing an
        /// alert log entry with the method name. An empty unit list returns sellers of every unit.
        /// The codes are ints written straight into the SQL text.
        /// </summary>
        public static List<VendedorFiltroV2> BuscarFiltroVendedores(List<int> unidades)
        {
            try
            {
                LogHandler.WriteAlertLog(string.Format("{0}", MethodBase.GetCurrentMethod().Name), MethodBase.GetCurrentMethod().DeclaringType.Name);

                var vendedores = new List<VendedorFiltroV2>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        var sql = $@"
                           SELECT
                                t.Unidade,
                                t.CodCliente,
                                t.Nome
                            FROM Clientes t
                            WHERE
                                t.Tipo = 'V'
                                AND Isnull(t.Inativo,0)=0
                                {(unidades.Count > 0 ? $"AND t.Unidade in ({string.Join(",", unidades)})" : string.Empty)}
                            ORDER BY t.Nome";
                        cmd.CommandText = sql;
                        cmd.Connection = conn;
                        using (DataTable dataTable = new DataTable())
                        {
                            dataTable.Load(cmd.ExecuteReader());

                            foreach (DataRow reader in dataTable.Rows)
                            {
                                var vendedor = new VendedorFiltroV2();
                                vendedor.codigoUnidade = reader["Unidade"].DefaultInt();
                                vendedor.codigo = reader["CodCliente"].DefaultInt();
                                vendedor.nome = reader["Nome"].DefaultString();

                                vendedores.Add(vendedor);
                            }
                        }
                    }
                }

                return vendedores;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(String.Format("{0}({1})", MethodBase.GetCurrentMethod().Name, String.Join(",", unidades)), ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        #endregion

        #region BuscarGerentes
        /// <summary>
        /// Returns the managers of the given units. The same query runs twice, first with Tipo "Z"
        /// to tag technician managers, then with "V" to tag commercial managers. A person who
        /// manages both kinds appears twice, once per tag.
        /// </summary>
        public static List<GerenteV2> BuscarGerentes(List<int> unidades)
        {
            try
            {
                LogHandler.WriteAlertLog($"{MethodBase.GetCurrentMethod().Name}({String.Join(",", unidades)})", MethodBase.GetCurrentMethod().DeclaringType.Name);

                var gerentes = new List<GerenteV2>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        // A person counts as a manager when at least one client of the requested
                        // Tipo has them as Gecom. Only active managers of the listed units are
                        // returned.
                        var sql = $@"
                            SELECT
                                ger.CodCliente, ger.Nome, ger.unidade 
                            FROM Clientes ger 
                            WHERE 
                                Isnull(ger.Inativo,0)=0 
                                AND ger.Unidade In ({String.Join(",", unidades)})
                                AND ger.CodCliente In (SELECT c.gecom FROM Clientes c WHERE c.Tipo = @Tipo And isnull(c.Gecom, 0) = ger.CodCliente)
                            ORDER BY ger.Nome";

                        cmd.CommandText = sql;

                        // The parameter is named without "@". SqlClient adds the prefix when it is
                        // missing, so it still binds to @Tipo.
                        cmd.Parameters.AddWithValue("Tipo", "Z");

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var gerente = new GerenteV2();
                                gerente.codigo = dr["CodCliente"].DefaultInt();
                                gerente.codigoUnidade = dr["unidade"].DefaultInt();
                                gerente.nome = dr["Nome"].DefaultString();
                                gerente.tipo = "tecnico";

                                gerentes.Add(gerente);
                            }

                            // Tipo is swapped to "V" before the second ExecuteReader, but that
                            // call comes after the first reader's using block has closed, since
                            // one connection cannot serve two open readers at the same time.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("Tipo", "V");
                        }

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var gerente = new GerenteV2();
                                gerente.codigo = dr["CodCliente"].DefaultInt();
                                gerente.codigoUnidade = dr["unidade"].DefaultInt();
                                gerente.nome = dr["Nome"].DefaultString();
                                gerente.tipo = "comercial";

                                gerentes.Add(gerente);
                            }
                        }
                    }
                }

                return gerentes;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog($"{MethodBase.GetCurrentMethod().Name}({String.Join(",", unidades)})", ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        #endregion

        #region V2 listaGerenteComercial
        /// <summary>
        /// Lists the sellers (Tipo 'V') of one unit by name, returned as SupervisorTecnico objects.
        /// Unlike the other seller queries, it has no Inativo filter, so inactive sellers are
        /// included. Errors are wrapped with " - " and the Source.
        /// </summary>
        public static List<SupervisorTecnico> listaGerenteComercial(int unidade)
        {
            try
            {
                var supervisoresTecnico = new List<SupervisorTecnico>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(@"SELECT 
                                    CodCliente, Nome
                                    FROM Clientes 
                                    WHERE Unidade= @unidade AND Tipo='V'
                                    ORDER BY Nome ASC",conn))
                    {
                        cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = unidade;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var supervisorTecnico = new SupervisorTecnico();
                                supervisorTecnico.codCliente = Convert.ToInt32(Funcoes.DbNull(reader, "CodCliente"));
                                supervisorTecnico.nome = Convert.ToString(Funcoes.DbNull(reader, "Nome"));
                                supervisoresTecnico.Add(supervisorTecnico);
                            }
                        }
                    }
                }
                return supervisoresTecnico;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        } 
        #endregion

        #region Validation
        /// <summary>
        /// Checks the input of a single technician change before any database work: the user must
        /// not be blank, and neither the order's internal code nor the technician code may be 0.
        /// The first failing rule throws InvalidRuleException.
        /// </summary>
        public static void AlterarTecnicoOsValidation(AlterarTecnicoOsParams alterarTecnicoOsParams)
        {
            if (string.IsNullOrWhiteSpace(alterarTecnicoOsParams.usuario))
            {
                throw new InvalidRuleException("Deve ser informado o usuario da alteração");
            }

            if (alterarTecnicoOsParams.codigoInternoOs == 0)
            {
                throw new InvalidRuleException("Deve ser informado o código interno da OS");
            }

            if (alterarTecnicoOsParams.codigoTecnico == 0)
            {
                throw new InvalidRuleException("Deve ser informado o código do técnico");
            }
        }

        /// <summary>
        /// Same checks for a batch. The user is checked once, then each item in order, so the first
        /// item with a zero order or technician code stops validation. An empty oss list passes.
        /// </summary>
        public static void AlterarTecnicosOsValidation(AlterarTecnicosOsParams alterarTecnicosOsParams)
        {
            if (string.IsNullOrWhiteSpace(alterarTecnicosOsParams.usuario))
            {
                throw new InvalidRuleException("Deve ser informado o usuario da alteração");
            }

            foreach (var altTecOs in alterarTecnicosOsParams.oss)
            {
                if (altTecOs.codigoInternoOs == 0)
                {
                    throw new InvalidRuleException("Deve ser informado o código interno da OS diferente de 0");
                }

                if (altTecOs.codigoTecnico == 0)
                {
                    throw new InvalidRuleException("Deve ser informado o código do técnico diferente de 0");
                }
            }
        }

        #endregion
    }
}
